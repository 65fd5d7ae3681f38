/*
 * Joins ISqlDataObject and IPridanexArchiveHeaterConfig into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexArchiveHeaterConfig : ISqlDataObject, IPridanexArchiveHeaterConfig
    {
    }
}
