namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Values are explicit, 0 to 2; Inactive is the value of an unset field.
    /// </summary>
    public enum ForceSensorState
    {
        /// <summary>
        /// no usage off force sensor in SMD removal
        /// </summary>
        Inactive = 0,
        /// <summary>
        /// force sensor is active, but only with small distance movement
        /// </summary>
        Soft = 1,

        /// <summary>
        /// force sensor is active, with larger distance movement for pickup of componentes pulled off
        /// </summary>
        Hard = 2
    }
}
