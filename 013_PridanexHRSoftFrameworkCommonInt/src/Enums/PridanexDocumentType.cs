/*
 * Undefined is -1, so a default-initialised value of this type reads as Image, which is 0.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexDocumentType
    {
        Undefined = -1,
        Image = 0,
        Csv = 1,
    }
}
