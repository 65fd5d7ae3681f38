namespace EvdeNo.Common.Enums
{
  /// <summary>
  /// Contains Sensor type, position: thermsensor, inside of heat chamber or at air head etc.
  /// </summary>
  public enum PridanexTemperatureSensorType
  {
    /// <summary>
    /// Undefined is -1, so IRS is 0 and TE1 to TE3 are 1 to 3.
    /// </summary>
    Undefined = -1,
    IRS = 0,
    TE1,
    TE2,
    TE3
  }
}
