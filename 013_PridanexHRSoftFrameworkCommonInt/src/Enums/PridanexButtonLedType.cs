namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// default(PridanexButtonLedType) is 0, which names no LED.
    /// </summary>
    public enum PridanexButtonLedType
    {
        // ReSharper disable once InconsistentNaming
        NextButtonLed = 10,
        CancelButtonLed=12,
        Tele,
        Wide
    }
}
