using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Enumeration values of profile type, which defined the types of soldering or reworking.
    /// </summary>
    [Serializable]
    public enum ProfileType : byte
    {
        /// <summary>
        /// Type undefined, dont know which process behavior.
        /// </summary>
        Undefined = 00,

        /// <summary>
        /// Supported in version upto 1.1.8
        /// </summary>
        Template = 01, //  special profile to modify in Wizzards  e.g. CBGA, Flip-Chip

        /// <summary>
        /// New supported type since version 1.1.9
        /// </summary>
        Profile = 02

    }
}
