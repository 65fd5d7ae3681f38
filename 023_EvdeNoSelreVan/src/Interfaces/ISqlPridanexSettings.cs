/*
 * Joins ISqlDataObject and IPridanexSettings into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexSettings : ISqlDataObject, IPridanexSettings
    {
    }
}
