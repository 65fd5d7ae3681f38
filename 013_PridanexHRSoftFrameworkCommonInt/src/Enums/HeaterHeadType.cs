namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    using System;

    /// <summary>
    /// LHead is 0, so an unset head type reads as LHead.
    /// </summary>
    [Serializable]
    public enum HeaterHeadType : byte
    {
        /// <summary>
        /// 550 long head
        /// </summary>
        LHead = 0,
        /// <summary>
        /// 550 short head
        /// </summary>
        SHead = 1
    }
}
