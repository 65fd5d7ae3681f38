/*
 * Assigns a usage to a channel, from Inactive at 0 through MiddleBottomHeater at 7.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexChannelUsageType
    {
       Inactive=0,
       TC1=1,
       TC2=2,
       TC3 = 3,
       Infrarot=4,
       HeatingFilament=5,
       TcChannelEnd=6,
       MiddleBottomHeater=7
    }
}
