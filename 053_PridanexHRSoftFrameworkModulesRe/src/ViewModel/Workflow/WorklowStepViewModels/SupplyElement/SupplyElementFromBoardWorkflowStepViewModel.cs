/*
 * Step view model for supplying an element from the board. The constructor passes only the side
 * bar to the base class and sets no additional view model, and Dispose only logs and flags that it
 * ran.
 */
using System;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SupplyElement
{
    public class SupplyElementFromBoardWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        #region constructor

        /// <summary>
        /// Forwards the side bar to the base class. The body is empty.
        /// </summary>
        public SupplyElementFromBoardWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel,
            IPridanexProfileEntity activeprofile) : base(sideBarViewModel)
        {
        }

        #endregion

        #region IDisposable Support

        private bool _disposed;

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Logs on every call. Because of the guard, the flag is set only the first time.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Disposing SupplyElementFromBoardWorkflowStepViewModel......");
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion

        #region statics fields

        /// <summary>
        /// Logger named after the declaring type, found by reflection.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
