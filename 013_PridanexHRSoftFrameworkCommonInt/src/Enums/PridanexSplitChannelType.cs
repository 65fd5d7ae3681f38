namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    using System;

    /// <summary>
    /// Values are sparse, 1 and 6, so the default value zero matches no member.
    /// </summary>
    [Serializable]
    public enum PridanexSplitChannelType : byte
    {
        /// <summary>
        /// type for "Live" image mit offset channel (TE1,IRE, 
        /// </summary>
        LiveWithOffset = 1,

        /// <summary>
        /// type for "Comparator" image
        /// </summary>
        Comparator = 6 
        
    }
}
