/*
 * Byte-backed choice where Desolder is 0 and therefore the default value.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexSolderDesolderType: byte
    {
        Desolder = 0,

        Solder = 1,
    }
}
