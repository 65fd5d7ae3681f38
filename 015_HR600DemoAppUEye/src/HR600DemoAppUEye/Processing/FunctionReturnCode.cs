namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// Return codes of the Engine's imaging steps. They travel as a plain int code like
    /// PRIDANEX.Profile.ImagingError (13000 to 13900) and are numbered on from there.
    /// </summary>
    public enum FunctionReturnCode
    {
        UndistortionImageFailed = 13901
    }
}
