/*
 * Joins ISqlDataObject and IPridanexProfile into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexProfile : ISqlDataObject, IPridanexProfile
    {
    }
}
