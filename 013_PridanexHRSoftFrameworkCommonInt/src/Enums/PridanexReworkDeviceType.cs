namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    using System;

    /// <summary>
    /// Byte-backed; HR550 is 0 and is the value of an unset device type.
    /// </summary>
    [Serializable]
    public enum PridanexReworkDeviceType : byte
    {
        /// <summary>
        /// Type HR 550
        /// </summary>
        HR550 = 0,

        /// <summary>
        /// Type HR 600/XL
        /// </summary>
        HR600XL = 1,
        None = 2

    }
}
