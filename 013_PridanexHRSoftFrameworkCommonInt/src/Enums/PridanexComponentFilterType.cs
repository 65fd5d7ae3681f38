/*
 * Lists component package kinds to filter by. No values are given, so Undefined is 0 and the rest
 * count up in order to CSP at 6.
 */
using System.Diagnostics.CodeAnalysis;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexComponentFilterType
    {
        Undefined,
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        BGA,
        QFP,
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        PLCC,
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        MLF,
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        SOIC,
        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        CSP
    }
}
