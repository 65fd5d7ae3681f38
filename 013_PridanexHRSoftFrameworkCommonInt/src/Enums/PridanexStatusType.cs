/*
 * Status values are numbered 0 to 8 implicitly, so inserting a member renumbers every later one;
 * Undefined is the default.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexStatusType
    {
        Undefined,
        Initialised,
        Ready,
        InProgress,
        Error,
        Warning,
        Referenzed,
        NullPosition,
        SingleControl        
    }
}
