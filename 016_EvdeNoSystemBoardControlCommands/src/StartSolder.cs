using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.SystemBoardControl;

namespace EvdeNo.SystemBoardControl.Commands
{
	/// <summary>
	/// Setze das Kommando zum Löten zu starten.
	/// </summary>
	public class StartSolder : PridanexCommand
	{
		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public override EvdeNo.Common.Interfaces.IPridanexCommand Clone()
		{
			// Carries no parameters or state, so a clone is a fresh instance with nothing to copy.
			return new StartSolder();
		}
	}
}
