namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Interface for adapter parameters
    /// whose are Generic object
    /// </summary>
    public class CameraAdapterParameters
    {
        //parameter collection
        public CameraParameters Parameters { get; set; }

        /// <summary>
        /// Parameters must be set before calling; the write goes through the CameraParameters
        /// indexer.
        /// </summary>
        protected void CallParameterProperty(string parameterName, object value)
        {
            Parameters[parameterName] = value;
        }
    }
}
