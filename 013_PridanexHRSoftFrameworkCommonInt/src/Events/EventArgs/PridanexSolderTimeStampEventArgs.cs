/*
 * Event data carrying one int time stamp, set in the constructor and read-only after that.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs
{
    public class PridanexSolderTimeStampEventArgs : System.EventArgs
    {
        public PridanexSolderTimeStampEventArgs(int timeStamp)
        {
            TimeStamp = timeStamp;
        }

        #region Properties

        public int TimeStamp { get; }

        #endregion
    }
}
