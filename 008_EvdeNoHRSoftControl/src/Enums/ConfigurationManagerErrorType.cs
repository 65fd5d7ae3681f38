/*
 * Lists the failure kinds a configuration manager reports for settings and calibration data;
 * Undefined is zero and the default.
 */
namespace EvdeNo.HRSoftControl.Enums
{
    public enum ConfigurationManagerErrorType
    {
        Undefined,
        SettingsDataNotValid,
        SettingsHasOneOrMoreInvalidFields,
        SettingsDublicateFound,
        CodeIsMandatoryField,
        CalibrationDataNotValid,
        CalibrationHasOneOrMoreInvalidFields,
        CalibrationDublicateFound,
    }
}
