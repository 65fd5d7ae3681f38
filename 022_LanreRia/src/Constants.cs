/*
 * Shared constants and small enums: a 640 by 480 image size, a calibration default with its
 * allowed range, solder CSV naming, data folder, firmware file and database names, plus integer
 * codes for motors, head positions, pipette, place mode, solder automation, user groups, search
 * types and tree node types.
 */
using System.ServiceModel;
using LanreRia.Wcf.Constants;
using System.ServiceModel.Channels;

namespace LanreRia
{
    public static class PridanexConstants
    {
        public const int ImageWidth = 640;
        public const int ImageHeight = 480;

        /// <summary>
        /// The default of 100000 lies inside the range given by the min and max below, 98000 to
        /// 120000; nothing here enforces that range.
        /// </summary>
        public const uint DefaultCalibrationValue = 100000;
        public const uint MaxCalibrationValue     = 120000;
        public const uint MinCalibrationValue     = 98000;

        #region solder csv file
        public const string CsvExtension = ".csv";
        public const string ProfilCsvName = "SolderCsv";

        #endregion
        #region Datapath
        /// <summary>
        //  \HRControl\
        /// </summary>
        public const string HrDataDir = @"PRIDANEX GmbH\HRControl\";
        /// <summary>
        // Binary
        /// </summary>
        public const string Hr600FwFile = @"HR600.hex";
        /// <summary>
        // SQL
        /// </summary>
        public const string Hr600DataBaseName = @"PridanexHrData";
        public const string DefaultSqlServer = @"localhost\SQLEXPRESS";

        #endregion
    }

    /// <summary>
    /// Numbering starts at 1, so default(MotorAddress), which is 0, matches no named motor.
    /// </summary>
    public enum MotorAddress
    {
        Motor1 = 1,
        Motor2 = 2,
        Motor3 = 3,
        Motor4 = 4,
    }

    public enum Head
    {
        DownPos0 = 0,
        DownPos1 = 1,
        DownPos2 = 2,
        DownPos3 = 3,
        DownPos4 = 4,
        DownPos5 = 5,
        DownPos6 = 6,
        /// <summary>
        /// Down has the same value as DownPos0, so Enum.ToString on 0 may return either name; Up =
        /// 10 leaves 7 to 9 unused.
        /// </summary>
        Down = DownPos0,
        Up = 10
    }

    public enum Pipette
    {
        Up = 1,
        Down = 2
    }

    public enum PlaceMode
    {
        Contact = 0,
        Drop = 1
    }

    public enum SolderAutomation
    {
        None = 0,
        Print = 1,
        Dip = 2
    }
    public enum UserGroup
    {
        StandarddUser = 0,
        PowerUser = 1,
        AdminUser = 2,
        InspectorUser = 3,
        TreeUser = 4 
    }
    public enum SearchType
    {
        TypeAll         = 0,
        TypeFolder      = 1,
        TypeUserFolder  = 2,
        TypeRootFolder  = 3,
        TypeUndef       = 4,
        TypeDubletten   = 5
    }
    public enum TreeNodeTypes
    {
        User       = 1,
        Profil     = 2,
        Container  = 3
    }   
}
