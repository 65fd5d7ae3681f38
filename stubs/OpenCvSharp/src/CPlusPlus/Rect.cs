// Stand-in for OpenCvSharp 2.x's OpenCvSharp.CPlusPlus.Rect (the C++ API rectangle).
namespace OpenCvSharp.CPlusPlus
{
    /// <summary>Integer rectangle of the C++ API.</summary>
    public struct Rect
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }
}
