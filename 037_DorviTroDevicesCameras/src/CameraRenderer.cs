using DorviTro.Data.Imaging.Renderer;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Camera renderer, render an image
    /// </summary>
    public class CameraRenderer : ImageRenderer
    {
        /// <summary>
        /// Adds nothing to ImageRenderer; all drawing comes from the base class.
        /// </summary>
        public CameraRenderer()
        {
        }
    }
}
