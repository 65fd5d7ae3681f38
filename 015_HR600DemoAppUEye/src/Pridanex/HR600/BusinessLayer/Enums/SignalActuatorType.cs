namespace Pridanex.HR600.BusinessLayer.Enums
{
    /// <summary>
    /// Calibration channels of the HR600 temperature signal: channel 0 holds the offset/gain pair
    /// for 175 °C, channel 1 the pair for 250 °C.
    /// </summary>
    public enum SignalActuatorType
    {
        SignalLow = 0,
        SignalHigh = 1
    }
}
