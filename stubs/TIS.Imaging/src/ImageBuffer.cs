// Stands in for The Imaging Source's ImageBuffer: one frame of the camera, lockable against being overwritten.
using System.Drawing;

namespace TIS.Imaging
{
    public class ImageBuffer
    {
        private readonly object _syncRoot = new object();
        private Bitmap _frame;
        private int _lockCount;

        internal ImageBuffer()
        {
        }

        /// <summary>
        /// A copy of the frame, so the caller may keep it after the buffer is overwritten; null
        /// before the first snap.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                lock (_syncRoot)
                {
                    return _frame == null ? null : _frame.Clone(new Rectangle(Point.Empty, _frame.Size), _frame.PixelFormat);
                }
            }
        }

        internal bool IsLocked
        {
            get { lock (_syncRoot) { return _lockCount > 0; } }
        }

        public void Lock()
        {
            lock (_syncRoot)
            {
                _lockCount++;
            }
        }

        public void Unlock()
        {
            lock (_syncRoot)
            {
                if (_lockCount > 0)
                {
                    _lockCount--;
                }
            }
        }

        internal void SetFrame(Bitmap frame)
        {
            lock (_syncRoot)
            {
                if (_frame != null)
                {
                    _frame.Dispose();
                }

                _frame = frame;
            }
        }
    }
}
