/*
 * Mutable progress record with an action name, a percentage, and processed and total counts;
 * nothing here keeps Percentage consistent with the two counts.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.Framework.Common.Common.Others
{
    public class PridanexProgressIndicator : IPridanexProgressIndicator
    {
        #region Public Properties

        public string ActionName { get; set; }
        public int Percentage { get; set; }
        public long ProcessedData { get; set; }
        public long TotalData { get; set; }

        #endregion Public Properties
    }
}
