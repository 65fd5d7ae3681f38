/*
 * Joins ISqlDataObject and IPridanexDocument into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexDocument : ISqlDataObject, IPridanexDocument
    {
    }
}
