namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// Processing error codes of the Engine's sequences. They travel as a plain int code like
    /// PRIDANEX.Profile.ProcessingError (12000 to 12006) and are numbered on from there.
    /// </summary>
    public enum ErrorCodes
    {
        CanNotLoadWafer = 12007,
        ERR_PROCESSING_FIRST_TRANSFORMATION_SECOND_ROTATION = 12008,
        ERR_PROCESSING_FINE_ROTATION = 12009
    }
}
