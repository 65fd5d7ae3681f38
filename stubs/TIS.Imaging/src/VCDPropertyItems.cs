// Stands in for The Imaging Source's VCDPropertyItems: the properties of the stand-in camera, each found by item, element and interface.
using System.Collections.Generic;

namespace TIS.Imaging
{
    /// <summary>
    /// The camera has brightness, contrast and white balance (red, green, blue) as ranges,
    /// exposure, its auto maximum and gain as absolute values, and auto exposure, auto gain, auto
    /// white balance and colour enhancement as switches. Any other property is missing (null).
    /// </summary>
    public class VCDPropertyItems
    {
        private readonly Dictionary<string, VCDPropertyInterface> _properties = new Dictionary<string, VCDPropertyInterface>();

        internal VCDPropertyItems()
        {
            AddRange(VCDIDs.VCDID_Brightness, VCDIDs.VCDElement_Value, 0, 255, 0);
            AddRange(VCDIDs.VCDID_Contrast, VCDIDs.VCDElement_Value, 0, 255, 0);
            AddRange(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceRed, 0, 255, 64);
            AddRange(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceGreen, 0, 255, 64);
            AddRange(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceBlue, 0, 255, 64);
            AddAbsolute(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Value, 0.00001, 30.0, 0.01);
            AddAbsolute(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_AutoMaxValue, 0.00001, 30.0, 0.1);
            AddAbsolute(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Value, 0.0, 48.0, 0.0);
            AddSwitch(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Auto);
            AddSwitch(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Auto);
            AddSwitch(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_Auto);
            AddSwitch(VCDIDs.VCDID_ColorEnhancement, VCDIDs.VCDElement_Value);
        }

        public VCDPropertyInterface FindInterface(string itemID, string elementID, string interfaceID)
        {
            VCDPropertyInterface property;
            return _properties.TryGetValue(Key(itemID, elementID, interfaceID), out property) ? property : null;
        }

        private void AddRange(string item, string element, int min, int max, int value)
        {
            _properties.Add(Key(item, element, VCDIDs.VCDInterface_Range), new VCDRangeProperty(min, max, value));
        }

        private void AddAbsolute(string item, string element, double min, double max, double value)
        {
            _properties.Add(Key(item, element, VCDIDs.VCDInterface_AbsoluteValue), new VCDAbsoluteValueProperty(min, max, value));
        }

        private void AddSwitch(string item, string element)
        {
            _properties.Add(Key(item, element, VCDIDs.VCDInterface_Switch), new VCDSwitchProperty());
        }

        private static string Key(string item, string element, string iface)
        {
            return item + "/" + element + "/" + iface;
        }
    }
}
