/*
 * Severities are numbered 0 to 5 from Information up to FatalError, so numeric comparison follows
 * declaration order.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexErrorSeverity
    {
        Information,
        Uncertain,
        Warning,
        SpecialError,
        Error,
        FatalError
    }
}
