/*
 * Tells device actions, with value 0, apart from user actions, with value 1.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexActionType
    {
        DeviceAction = 0,
        UserAction = 1
    }
}
