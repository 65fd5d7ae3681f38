/*
 * Fixed string names for configuration types, exposed as get-only static properties initialised
 * once from literals, so every caller shares one spelling per key.
 */
namespace Pridanex.HRSoft.Framework.UI.UI.Resources
{
	public static class SettingsKeys
    {
        //Configs Types
        public static string HrSoft2 { get; } = "HRSoft2";
        public static string ImageProcessing { get;} = "ImageProcessing";
        public static string MotionControl { get;} = "MotionControl";
        public static string NewMotionControl {get;} = "NewMotionControl";
        public static string RpcCamera { get;} = "RPCCamera";
        public static string SystemBoard { get;} = "SystemBoard";
        public static string VisionBox { get;} = "VisionBox";
    }
}
