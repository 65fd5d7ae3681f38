namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Módy triggera kamery; hodnoty sú konštanty is_SetExternalTrigger uEye API. Unknown je mód,
    /// ktorý kamera hlási a ktorý tu nie je uvedený.
    /// </summary>
    public enum UEyeTriggerMode
    {
        Unknown = -1,
        Off = 0,
        Software = 4104
    }
}
