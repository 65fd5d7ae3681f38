namespace Pridanex.HR600.BusinessLayer.Enums
{
    /// <summary>
    /// Start indices of the register blocks in the HR600 I/O register (the layout of 045's
    /// Hr600Constants.DataRegister): version block 0 to 1, state block 2 to 11, measure block 12 to
    /// 19, profile block 20 to 51.
    /// </summary>
    public enum EHDIoRegisterMappingV1
    {
        EXT_EX_FIRMWARE_VERSION = 0,
        EXT_EX_SERIAL_NUMBER = 1,
        EDS_EX_COMMON_DEVICE_MODE = 2,
        EDS_EX_CURRENT_TEMPERATUR_VALUE = 12,
        EPP_EX_PROFILE_DATE = 20,
        EPP_EX_PROFILE_ID = 23
    }
}
