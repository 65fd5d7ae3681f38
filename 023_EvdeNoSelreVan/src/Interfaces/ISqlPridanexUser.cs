/*
 * Joins ISqlDataObject and IPridanexUser into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexUser : ISqlDataObject, IPridanexUser
    {
    }
}
