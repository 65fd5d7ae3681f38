/*
 * Joins ISqlDataObject and IPridanexHeaterConfig into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexHeaterConfig : ISqlDataObject, IPridanexHeaterConfig
    {
    }
}
