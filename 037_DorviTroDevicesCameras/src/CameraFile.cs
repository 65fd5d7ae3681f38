/*
 * Camera whose open always succeeds and whose close does nothing, so it touches no device.
 */
using DorviTro.Data.Imaging;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Defines a camera which grab from somme files
    /// </summary>
    public class CameraFile : Camera
    {
        protected override bool OnOpen()
        {
            return true;
        }

        protected override void OnClose()
        {
            
        }

        /// <summary>
        /// Created once per camera, so Parameters returns the same instance on every call.
        /// </summary>
        private CameraFileParameters parameters = new CameraFileParameters();
        public override CameraParameters Parameters
        {
            get
            {
                return parameters;
            }
        }
    }
}
