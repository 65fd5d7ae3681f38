/*
 * Joins ISqlDataObject and IPridanexCalibration into one type, adding no members.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexCalibration : ISqlDataObject, IPridanexCalibration
    {
    }
}
