/*
 * Holds a firmware error number, its active flag and its source type, the values
 * IPridanexErrorLogEntity keeps as Error, IsActive and ErrorSource.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others.FwErrorInfo
{
    public class FwErrorStatus
    {
        #region Properties

        public PridanexFwErrorNumber ErrorNumber { get; set; }
        public bool IsActive { get; set; }

        public PridanexErrorSourceType ErrorSource { get; set; }

        #endregion
    }
}
