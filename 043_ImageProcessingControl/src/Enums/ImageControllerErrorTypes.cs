namespace ImageProcessingControl.Enums
{
    /// <summary>
    /// enum to define <see cref="ImageProcessingController"/> Errors.
    /// </summary>
    public enum ImageControllerErrorTypes
    {
        /// <summary>
        /// Undefined error.
        /// </summary>
        Undefined,
        /// <summary>
        /// <see cref="ImageProcessingController"/> is not initalized.
        /// </summary>
        NotInizialized,
        /// <summary>
        /// could not get <see cref="ICameraParameter"/> Interface.
        /// </summary>
        CameraParameterGet,
        /// <summary>
        /// could not set <see cref="ICameraParameter"/> Interface.
        /// </summary>
        CameraParameterSet,
        /// <summary>
        /// could not get <see cref="IAlgorithmOutputParameter"/> Interface.
        /// </summary>
        AlgorithmOutputParameterGet,
        /// <summary>
        /// could not set <see cref="IAlgorithmOutputParameter"/> Interface.
        /// </summary>
        AlgorithmOutputParameterSet,
        /// <summary>
        /// could not get <see cref="IComparatorParameter"/> Interface.
        /// </summary>
        ComparatorParameterGet,
        /// <summary>
        /// could not set <see cref="IComparatorParameter"/> Interface.
        /// </summary>
        ComparatorParameterSet,
        /// <summary>
        ///  could not get <see cref="ISplitOpticParameter"/> Interface.
        /// </summary>
        SplitOpticParameterGet,
        /// <summary>
        ///  could not set <see cref="ISplitOpticParameter"/> Interface.
        /// </summary>
        SplitOpticParameterSet,
        /// <summary>
        ///  could not get <see cref="IThresholdParameter"/> Interface.
        /// </summary>
        ThresholdParameterGet,
        /// <summary>
        ///  could not set <see cref="IThresholdParameter"/> Interface.
        /// </summary>
        ThresholdParameterSet,
        /// <summary>
        ///  could not set <see cref="IZoomPanelParameter"/> Interface.
        /// </summary>
        ZoomPanelParameterSet,
        /// <summary>
        ///  could not get <see cref="IZoomPanelParameter"/> Interface.
        /// </summary>
        ZoomPanelParameterGet,
        /// <summary>
        /// Could not find Parametername. This can lead to a bug. Check the internal property Parameters in Command.
        /// </summary>
        UnknownParameterName,
        /// <summary>
        /// Cannot convert string to int.
        /// </summary>
        CannotParseInt,
        /// <summary>
        /// Cannot convert string to an image format.
        /// </summary>
        CannotParseImageFormat,
        /// <summary>
        /// Cannot convert string to enum.
        /// </summary>
        CannotParseEnum,
        /// <summary>
        /// Cannot convert string to <see cref="SplitChannelTypes"/>.
        /// </summary>
        CannotParseSplitChannelType,
    }
}
