/*
 * Holds shared string constants for keys, a separator, a settings file location and name, plus a
 * camera enumeration.
 */
namespace LannoLix.Constants
{
    #region constants

    public static class AppConstants
    {
        public const string Address = "address";
        public const string Lang = "mode";

        public const string SemicolonSeparator = ";";

        /// <summary>
        /// A verbatim string, so the backslash separates two directory levels.
        /// </summary>
        public const string ApplicationDirectory = @"Pridanex GmbH\HRControl";
        public const string FileName = "ViewerSettings.xml";

        public const string MainViewModelKey = "MainVieModel";

        public enum Cameras
        {
            /// <summary>
            /// Explicit values keep integer casts stable.
            /// </summary>
            TopCam = 0, BotCam = 1, RpcCam = 2, BvModul = 3
        }


    }


    #endregion constants
}
