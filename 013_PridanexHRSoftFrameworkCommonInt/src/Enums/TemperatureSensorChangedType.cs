namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Tc is 0, so a default value selects thermocouple rather than infrared.
    /// </summary>
    public enum TemperatureSensorChangedType
    {
        /// <summary>
        /// Type is thermocouple for temperature.
        /// </summary>
        Tc,

        /// <summary>
        /// Type is infrared for temperature.
        /// </summary>
        Ir
    }
}
