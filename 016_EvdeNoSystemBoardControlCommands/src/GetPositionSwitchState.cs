/*
 * Exposes the position-switch results as a list of flags: index 0 is read as the storage table's
 * center position and index 1 as the vision box standby position. Each accessor returns false
 * while the list is too short to hold its index.
 */
using System.Collections.Generic;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.SystemBoardControl;

namespace EvdeNo.SystemBoardControl.Commands
{
	/// <summary>
	/// Commando zum Prüfen der Postionsschalter
	/// </summary>
	public class GetPositionSwitchState : PridanexCommand
	{
		private const int NUMBER_STORAGE_TABLE = 0;
		private const int NUMBER_VISION_BOX_STANDBY_POSITION = 1;

		private readonly List<bool> _states = new List<bool>();

		public List<bool> States
		{
			get
			{
				return _states;
			}
		}

		public bool StorageTableInCenterPosition
		{
			get { return _states.Count > NUMBER_STORAGE_TABLE &&  States[NUMBER_STORAGE_TABLE]; }
		}

		public bool VisionBoxInStandByPosition
		{
			get { return _states.Count > NUMBER_VISION_BOX_STANDBY_POSITION && States[NUMBER_VISION_BOX_STANDBY_POSITION]; }
		}

		public override EvdeNo.Common.Interfaces.IPridanexCommand Clone()
		{
			var result = new GetPositionSwitchState();
			// Copies the flag values into the clone's own list, so later changes to either list
			// leave the other unchanged.
			result.States.AddRange(States);
			return result;
		}
	}
}
