/*
 * Step view model for preparing board orientation with the vision box. The side bar view model
 * goes to the base class, and no other state is kept apart from a logger and a disposed flag.
 * Dispose() forwards to Dispose(true).
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.PrepareOrientBoardWithVisionBox
{
    public class PrepareOrientBoardWithVisionBoxViewModel : BaseWorkflowStepViewModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _disposed;

        public PrepareOrientBoardWithVisionBoxViewModel(InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeprofil) : base(sideBarViewModel)
        {

        }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only logs at debug level and records disposal. A repeated call logs again but leaves the
        /// flag as it is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing PrepareOrientBoardWithVisionBoxViewModel......");
            }
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
