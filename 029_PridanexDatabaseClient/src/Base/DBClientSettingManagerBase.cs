/*
 * Adds settings and calibration access on top of the profile manager. Each call is forwarded to
 * the host when it is available, and otherwise returns null, false or an empty string.
 */
#region Using Directives

using System;
using GarneVo.Basic;
using LanreRia.DataObjects;

using Pridanex.Database.Client.ComInterface;

#endregion Using Directives

namespace Pridanex.Database.Client.Base
{
	/// <summary>
	/// Stacks on the profile manager, so one object offers profile, tree, document and settings
	/// calls.
	/// </summary>
	public class DBClientSettingManagerBase : CBClientProfilManagerBase, ISettingsManagerBase
	{
		public SettingsObj GetSettingsFromCode(Int32 nTransActionId, String settingcode)
		{
			if (IsHostAvailable() == false)
				return null;

			return MyHost.GetSettingsFromCode(nTransActionId, settingcode);
		}

        public Boolean WriteSettingsByCode(Int32 nTransActionId, SettingsObj data)
        {
			if (IsHostAvailable() == false)
				return false;

			return MyHost.WriteSettingsByCode(nTransActionId, data);
        }

        /// <summary>
        /// An empty string when no host is available; otherwise the host's signature text.
        /// </summary>
        public String GetLastCalibrationSignature()
        {
            if (IsHostAvailable() == false)
                return string.Empty;

            return MyHost.GetLastCalibrationSignature();
        }

        public CalibrationObj GetLastCalibrationObj()
        {
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetLastCalibrationObj();
        }

        /// <summary>
        /// False without a host; otherwise the host's result for storing the calibration object.
        /// </summary>
        public bool AddNewCalibration(CalibrationObj obj)
        {
            if (IsHostAvailable() == false)
                return false;

            return MyHost.AddNewCalibration(obj);
        }
    }
}
