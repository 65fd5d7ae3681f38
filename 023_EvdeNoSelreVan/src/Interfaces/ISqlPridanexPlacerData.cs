/*
 * Joins ISqlDataObject and IPridanexPlacerData into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexPlacerData : ISqlDataObject, IPridanexPlacerData
    {
    }
}
