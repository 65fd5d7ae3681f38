/*
 * Names three HR550 board kinds, each tied to an explicit numeric code.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
  public enum BoardType
  {
    Hr550Controller = 112,
    Hr550Powerboard = 113,
    Hr550Satellite = 114
  }
}
