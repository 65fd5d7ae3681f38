/*
 * Names the permissions a user can be granted, from profile editing and options up to service and
 * calibration functions.
 */
namespace EvdeNo.HRSoftControl.Enums
{
    /// <summary>
    /// Vererbung ist nicht möglich!
    /// </summary>
    public enum UserPermissionType
    {
        /// <summary>
        /// Values follow declaration order, so stored permission numbers change if members are
        /// inserted or reordered.
        /// </summary>
        Undefined,

        EditProfil,
        ChangeOptions,
        FirmwareUpdate,

        ServiceMode,
        AdminUser,
        DatabaseAdmin,
        SetSernumber,
        SetWorkHours,
        ShowVoltageCurve,
        AdminAxisPositions,
        AdminPlacerCalibration,
        ExtraControls,
        SaveStatusPosition,
        ShowDiagnose,
        ShowArchiv,
        CalFunction,
        TemperaturCal,
    }
}
