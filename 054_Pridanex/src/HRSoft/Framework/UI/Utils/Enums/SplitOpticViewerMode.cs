namespace Pridanex.HRSoft.Framework.UI.Utils.Enums
{
    /// <summary>
    /// Live is value 0, so it is the default of an unset field.
    /// </summary>
    public enum SplitOpticViewerMode
    {
        Live,
        /// <summary>
        /// Will work on the side webcam stream and IP camera stream.
        /// </summary> 
        SplitConfig,
        /// <summary>
        /// Camera 1 - Front webcam - Used For Live Mode
        /// Camera 2 - Rear IP Camera (Used for Split Mode)
        /// Camera 3 - Rear IP Camera (Used for Split Mode)
        /// </summary>
        SplitLive
    }
}
