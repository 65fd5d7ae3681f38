/*
 * Serializable group of general settings shown under the display name Common: a chart list, the
 * database connection, the window position, and device, language and measurement values.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2
{
    [System.Serializable]
    [DisplayName("Common")]
    public class HRSoft2CommonValues
    {
        #region Public Properties

        public List<PridanexChart> ChartList { get; set; }

        public DatabaseConnection DatabaseConnection { get; set; }

        public RPCWindowPosition RPCWindowPosition { get; set; }

        public string DeviceType { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// Unit is millimetres according to the name, stored as a whole number, unlike the double
        /// print station height below.
        /// </summary>
        public int MotorContactDriveWayInMilimeter { get; set; }

        public double PrintStationHeightInMilimeter { get; set; }

        public string TimezoneGainUnit { get; set; }

        public int VisionBoxDriveResolutionInMicrometer { get; set; }

        #endregion Public Properties
    }
}
