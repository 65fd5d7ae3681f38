using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.SystemBoardControl;

namespace EvdeNo.SystemBoardControl.Commands
{
	/// <summary>Kommando für Steuern des Pressluftzylinders.</summary>
	public class SetTwoWayValvePower : PridanexCommand
	{
		/// <summary>Konstruktor</summary>
		public SetTwoWayValvePower()
		{
			// Parameters receives the value PowerOn has during construction, which is false. The
			// auto-property does not write to Parameters.
			Parameters.Add(PowerOn);
		}

		/// <summary>
		/// Spezifiziert den DO-Pin.
		/// </summary>
		/// <value>The DO pin.</value>
		public bool PowerOn { get; set; }

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public override EvdeNo.Common.Interfaces.IPridanexCommand Clone()
		{
			var retValue = new SetTwoWayValvePower
			               {
				               PowerOn = PowerOn
			               };
			return retValue;
		}
	}
}
