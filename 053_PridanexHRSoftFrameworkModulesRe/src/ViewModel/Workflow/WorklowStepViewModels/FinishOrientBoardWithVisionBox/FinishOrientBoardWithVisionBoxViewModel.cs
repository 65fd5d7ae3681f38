/*
 * Workflow step view model for finishing board orientation with the vision box; it hands only the
 * sidebar view model to the base class and sets no additional view model of its own. Disposal
 * writes a debug message and records that it has happened.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.FinishOrientBoardWithVisionBox
{
    public class FinishOrientBoardWithVisionBoxViewModel : BaseWorkflowStepViewModel
    {
        #region Fields

        /// <summary>
        /// Static logger shared by all instances, named after this class through reflection.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _disposed;

        #endregion

        #region Constructors

        public FinishOrientBoardWithVisionBoxViewModel(InfoSideBarArrangeViewModel sideBarViewModel,
                                                       IPridanexProfileEntity activeprofil)
            : base(sideBarViewModel)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Public entry point; it always passes true to the protected overload.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing FinishOrientBoardWithVisionBoxViewModel......");
            }

            // After the first call this guard skips the assignment, but the debug message above is
            // still written each time.
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion
    }
}
