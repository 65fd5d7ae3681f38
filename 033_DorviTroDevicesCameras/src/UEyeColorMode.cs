namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Farebné módy kamery; hodnoty sú konštanty IS_SET_CM_* uEye API.
    /// </summary>
    public enum UEyeColorMode
    {
        Rgb32 = 0,
        Rgb24 = 1,
        Monochrom = 6
    }
}
