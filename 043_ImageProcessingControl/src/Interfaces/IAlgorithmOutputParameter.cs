/*
 * Settings that choose which processing outputs are used, including the split channel type.
 */
using ImageProcessingControl.Enums;

namespace ImageProcessingControl.Interfaces
{
    public interface IAlgorithmOutputParameter
    {
        bool UseSplitChannnel { get; set; }
        SplitChannelTypes SplitChannelType { get; set; }
        bool UseSplitOptic { get; set; }
        bool UseZoomPanel { get; set; }
    }
}
