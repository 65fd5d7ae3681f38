/*
 * Region names used for Prism region lookups. Each value is spelled the same as its constant.
 * DialogService passes the literal "OverlayRegion", so that value must keep its spelling.
 */
namespace Pridanex.HRSoft.Framework.UI.Data.Names
{
    public static class ApplicationRegionNames
    {
        public const string HeaderCenterRegion = "HeaderCenterRegion";
        public const string HeaderLeftRegion = "HeaderLeftRegion";
        public const string HeaderRegion = "HeaderRegion";
        public const string HeaderRightRegion = "HeaderRightRegion";

		public const string MainRegion = "MainRegion";
		public const string ModuleMainRegion = "ModuleMainRegion";
        public const string OverlayRegion = "OverlayRegion";
    }
}
