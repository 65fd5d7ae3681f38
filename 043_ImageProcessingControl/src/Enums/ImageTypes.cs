namespace ImageProcessingControl.Enums
{
    /// <summary>
    /// enum to define the image type.
    /// </summary>
    public enum ImageTypes
    {
        /// <summary>
        /// unitialized definition
        /// </summary>
        Undefined,
        /// <summary>
        /// 24 bit color image
        /// </summary>
        Rgb24, 
    }
}
