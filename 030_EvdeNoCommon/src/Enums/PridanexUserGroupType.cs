/*
 * User groups; Undefined is -1, so StandardUser is 0 and TreeUser is 4.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexUserGroupType
  {
    Undefined = -1,
    StandardUser,
    PowerUser,
    AdminUser,
    InspectorUser,
    TreeUser
  }
}
