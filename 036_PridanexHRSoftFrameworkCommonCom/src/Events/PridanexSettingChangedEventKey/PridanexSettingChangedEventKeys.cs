/*
 * Shared string keys for setting-change messages, so that senders and receivers compare the same
 * values. These are const fields, so their values are copied into calling code at compile time,
 * and changing one needs a rebuild of every assembly that uses it. Each of the 26 values is
 * distinct.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Events.PridanexSettingChangedEventKey
{
  public static class PridanexSettingChangedEventKeys
  {
    #region Constants

    /// <summary>
    /// The chart keys hold short position or channel names rather than the longer ChangedKey form
    /// used by the other keys.
    /// </summary>
    public const string BottomCenterChartChangedKey = "BottomCenter";
    public const string BottomLeftChartChangedKey = "BottomLeft";
    public const string BottomRightChartChangedKey = "BottomRight";
    public const string DeviceTypeChangedKey = "DeviceTypeChangedKey";
    public const string FanRotationKey = "FanRotation";
    /// <summary>
    /// The value reads ForceSensorInfoChangedKey, not the constant's own name; matching is done on
    /// the value.
    /// </summary>
    public const string ForceSensorHardChangedKey = "ForceSensorInfoChangedKey";
    public const string ForceSensorHysteresisChangedKey = "ForceSensorHysteresisChangedKey";
    public const string ForceSensorSensitiveChangedKey = "ForceSensorSensitiveChangedKey";
    public const string HotAirOutputChartChangedKey = "HotAirOutput";
    public const string IRErmitterChartChangedKey = "IRErmitter";
    public const string IRSChartChangedKey = "IRS";
    public const string IRTopChartChangedKey = "IRTop";
    public const string LanguageChangedKey = "LanguageChangedKey";
    public const string TC1ChartChangedKey = "TC1";
    public const string TC2ChartChangedKey = "TC2";
    public const string TC3ChartChangedKey = "TC3";
    public const string TCChannelEndChartChangedKey = "TCChannelEnd";
    /// <summary>
    /// The value uses the mixed casing TcHotAir.
    /// </summary>
    public const string TCHotAirChartChangedKey = "TcHotAir";
    public const string TCUSTRChartChangedKey = "TCUSTR";
    public const string TeleObjectivXPixelshiftChangedKey = "TeleObjectivXPixelshiftChangedKey";
    public const string TeleObjectivYPixelshiftChangedKey = "TeleObjectivYPixelshiftChangedKey";
    public const string TemperatureDisplayChartChangedKey = "TemperatureDisplay";
    public const string TimeZoneGainUnitChangedKey = "TimeZoneGainUnitChangedKey";
        public const string WideAngleXPixelshiftChangedKey = "WideAngleXPixelshiftChangedKey";
        public const string WideAngleYPixelshiftChangedKey = "WideAngleYPixelshiftChangedKey";
        public const string Distance2ReduceZVelocityChangedKey = "Distance2ReduceZVelocityChangedKey";

    #endregion Constants
  }
}
