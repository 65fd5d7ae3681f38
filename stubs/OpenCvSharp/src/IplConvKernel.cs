// Stand-in for OpenCvSharp 2.x's IplConvKernel (structuring element of Erode/Dilate); null means a 3x3 rectangle.
extern alias cv4;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>A structuring element for morphology.</summary>
    public class IplConvKernel
    {
        internal Cv4.Mat Kernel { get; private set; }
    }
}
