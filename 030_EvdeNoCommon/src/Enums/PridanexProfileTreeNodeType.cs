/*
 * Kinds of profile tree node; the zero default is spelled Undefine.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexProfileTreeNodeType
  {
    Undefine = 0,
    UserNameNode,
    ProfileNode,
    ContainerNode
  }
}
