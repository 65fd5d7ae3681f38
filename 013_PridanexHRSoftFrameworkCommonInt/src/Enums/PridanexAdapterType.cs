/*
 * Lists the five adapter types as byte values 0 to 4, marked Serializable; IPridanexProfileEntity
 * stores one as Adapter.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    [Serializable]
    // ReSharper disable once InconsistentNaming
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming",Justification="Reviewed.")]
    public enum PridanexAdapterType : byte
    {
        AD0Square60x60 = 0,
        AD1Square40x40 = 1,
        AD2Square30x30 = 2,
        AD3Square20x20 = 3,
        AD4Diameter10 = 4
    }
}
