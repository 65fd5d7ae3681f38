// Stands in for The Imaging Source's FrameFilter: the "Rotate Flip" filter, which flips each frame by its "Flip V" and "Flip H" parameters.
using System.Collections.Generic;
using System.Drawing;

namespace TIS.Imaging
{
    /// <summary>
    /// Stores boolean parameters by name; Apply flips a frame in place using only "Flip V" and
    /// "Flip H".
    /// </summary>
    public class FrameFilter
    {
        internal const string RotateFlipName = "Rotate Flip";

        private readonly Dictionary<string, bool> _boolParameters = new Dictionary<string, bool>();

        internal FrameFilter()
        {
        }

        public void SetBoolParameter(string name, bool value)
        {
            lock (_boolParameters)
            {
                _boolParameters[name] = value;
            }
        }

        internal void Apply(Bitmap frame)
        {
            bool flipV, flipH;
            lock (_boolParameters)
            {
                _boolParameters.TryGetValue("Flip V", out flipV);
                _boolParameters.TryGetValue("Flip H", out flipH);
            }

            if (flipV && flipH)
            {
                frame.RotateFlip(RotateFlipType.RotateNoneFlipXY);
            }
            else if (flipV)
            {
                frame.RotateFlip(RotateFlipType.RotateNoneFlipY);
            }
            else if (flipH)
            {
                frame.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
        }
    }
}
