/*
 * Mutable pair of enum values, a board type and a channel usage type, with no validation.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.BoardChannelCalibration
{
    public class BoardChannelCalibrationParameter
    {
        public HR550BoardTypes BoardType { get; set; }

        public PridanexChannelUsageType ChannelUsageUsageType { get; set; }
    }
}
