// Stands in for The Imaging Source's VCDIDs (the names of the camera properties, their elements and interfaces).
namespace TIS.Imaging
{
    /// <summary>
    /// Item, element and interface names here are plain words, which VCDPropertyItems joins with
    /// slashes to key its property lookup.
    /// </summary>
    public static class VCDIDs
    {
        public const string VCDID_Brightness = "Brightness";
        public const string VCDID_Contrast = "Contrast";
        public const string VCDID_Exposure = "Exposure";
        public const string VCDID_Gain = "Gain";
        public const string VCDID_WhiteBalance = "WhiteBalance";
        public const string VCDID_ColorEnhancement = "ColorEnhancement";

        public const string VCDElement_Value = "Value";
        public const string VCDElement_Auto = "Auto";
        public const string VCDElement_AutoMaxValue = "AutoMaxValue";
        public const string VCDElement_WhiteBalanceRed = "WhiteBalanceRed";
        public const string VCDElement_WhiteBalanceGreen = "WhiteBalanceGreen";
        public const string VCDElement_WhiteBalanceBlue = "WhiteBalanceBlue";

        public const string VCDInterface_Range = "Range";
        public const string VCDInterface_Switch = "Switch";
        public const string VCDInterface_AbsoluteValue = "AbsoluteValue";
    }
}
