namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Módy blesku kamery; hodnoty sú konštanty is_SetFlashStrobe uEye API.
    /// </summary>
    public enum UEyeFlashMode
    {
        Off = 0
    }
}
