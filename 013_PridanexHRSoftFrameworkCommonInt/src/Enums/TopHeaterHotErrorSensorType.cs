namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Values run 0 to 3: 1 and 2 each name a single source, and 3 means both. Numerically 1 | 2 is
    /// 3, though the enum has no Flags attribute.
    /// </summary>
    public enum TopHeaterHotErrorSensorType
    {
        /// <summary>
        /// When is "TOPHeaterHotError" not false, use the value for TOPHeaterHotErrorSensor
        /// </summary>
        TopHeaterHotNoneError,

        /// <summary>
        /// IR-Sensor Overheat
        /// </summary>
        TopHeaterHotIRError,

        /// <summary>
        /// Filament Overheat
        /// </summary>
        TopHeaterHotHeatingFilamentError,

        /// <summary>
        /// Both - Infrared and Filament Overheat
        /// </summary>
        TopHeaterHotCntError
    }
}
