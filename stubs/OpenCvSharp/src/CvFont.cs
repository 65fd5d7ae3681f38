// Stand-in for OpenCvSharp 2.x's CvFont (Hershey font for PutText).
namespace OpenCvSharp
{
    /// <summary>A Hershey font: face, scale, thickness and line type.</summary>
    public class CvFont
    {
        public CvFont(FontFace fontFace, double hscale, double vscale, double shear = 0, int thickness = 1, LineType lineType = LineType.Link8)
        {
            FontFace = fontFace;
            HScale = hscale;
            Thickness = thickness;
            LineType = lineType;
        }

        /// <summary>Width scale; PutText draws with it (OpenCV 4 has one scale for both directions, so vscale and shear are not used).</summary>
        public double HScale { get; private set; }

        internal FontFace FontFace { get; private set; }
        internal int Thickness { get; private set; }
        internal LineType LineType { get; private set; }
    }
}
