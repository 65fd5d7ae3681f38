namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// Describes the settings used for the hardware-controlled light 
    /// sequencing performed by the hard contrast algorithm.
    /// </summary>
    public class FindBestContrastHardwareSettings
    {
        /// <summary>
        /// Indicates whether or not hard contrast hardware control is active.
        /// </summary>
        public bool Activated { get; set; }

        /// <summary>
        /// Indicates the lightValue the hardware controlled light sequence will start at.
        /// </summary>
        public int StartLightValue { get; set; }

        /// <summary>
        /// Indicates the lightValue the hardware controlled light sequence will end at.
        /// </summary>
        public int EndLightValue { get; set; }
    }
}
