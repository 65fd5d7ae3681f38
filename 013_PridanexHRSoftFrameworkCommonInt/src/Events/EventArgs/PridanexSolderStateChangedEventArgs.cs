/*
 * Event data reporting a new solder state, fixed at construction; deriving from System.EventArgs
 * lets it be used with EventHandler<T>.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs
{
    public class PridanexSolderStateChangedEventArgs : System.EventArgs
    {
        public PridanexSolderStateChangedEventArgs(PridanexSolderStateType solderState)
        {
            SolderState = solderState;
        }

        #region Properties

        public PridanexSolderStateType SolderState { get; }

        #endregion
    }
}
