/*
 * Joins ISqlDataObject and IPridanexArchive into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexArchive : ISqlDataObject, IPridanexArchive
    {
    }
}
