namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Parameters surface for CameraFile
    /// </summary>
    public class CameraFileParameters : CameraParameters
    {
        /// <summary>
        /// Adds nothing to CameraParameters; all behaviour comes from the base collection.
        /// </summary>
        public CameraFileParameters()
        {
         
        }
    }
}
