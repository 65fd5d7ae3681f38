namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Defines the parser rules for PridanexProtocol.
    /// </summary>
    public enum PridanexProtocolVersionType
    {
        /// <summary>
        /// BasicVersion is 0, so an unset version selects the basic parser rules.
        /// </summary>
        BasicVersion,
        Version2014
    }
}
