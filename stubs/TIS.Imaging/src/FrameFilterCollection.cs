// Stands in for The Imaging Source's FrameFilterCollection (the filters applied to every frame of the device).
using System.Collections.ObjectModel;

namespace TIS.Imaging
{
    public class FrameFilterCollection : Collection<FrameFilter>
    {
    }
}
