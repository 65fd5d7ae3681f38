/*
 * Joins ISqlDataObject and IPridanexArchiveProfile into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexArchiveProfile : ISqlDataObject, IPridanexArchiveProfile
    {
    }
}
