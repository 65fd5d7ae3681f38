namespace ImageProcessingControl.Enums
{
    /// <summary>
    /// enum to define the output channel from algorithm processing.
    /// </summary>
    public enum SplitChannelTypes
    {
        /// <summary>
        /// unitialized channel.
        /// </summary>
        Undefined,
        /// <summary>
        /// live-image with offset.
        /// </summary>
        LiveWithOffset,
        /// <summary>
        /// split green channel.
        /// </summary>
        ChannelSplitGreen,
        /// <summary>
        /// split red channel.
        /// </summary>
        ChannelSplitRed,
        /// <summary>
        /// threshold red channel.
        /// </summary>
        ThresholdRed,
        /// <summary>
        /// threshold green channel.
        /// </summary>
        ThresholdGreen,
        /// <summary>
        /// comparator channel.
        /// </summary>
        Comparator
    }
}
