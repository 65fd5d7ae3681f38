/*
 * Pairs a firmware error number with an active flag; FwErrorStatus has the same two fields plus
 * the error source.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others.FwErrorInfo
{
    public class FwErrorInfo
    {
        #region Properties

        public PridanexFwErrorNumber ErrorNumber { get; set; }
        public bool IsActive { get; set; }

        #endregion
    }
}
