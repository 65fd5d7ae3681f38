/*
 * Workflow step view model for the dip element step: it passes the sidebar view model to the base
 * class and attaches a DipElementWorkflowStepAdditionalViewModel built from the active profile as
 * its additional view model. Disposal only writes a debug message and marks the instance as
 * disposed; it does not dispose the additional view model.
 */
using System.Reflection;

using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;

using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.DipElement
{
    /// <summary>
    /// WorkflowStepViewModel of Dip Element
    /// </summary>
    public class DipElementWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        #region Fields

        /// <summary>
        /// One logger per class, named after the declaring type that reflection finds when the type
        /// is initialized.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _disposed;

        #endregion

        #region Constructors

        public DipElementWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel,
                                               IPridanexProfileEntity activeProfile)
            : base(sideBarViewModel)
        {
            AdditionalViewModel = new DipElementWorkflowStepAdditionalViewModel(activeProfile);
        }

        #endregion

        #region Methods

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
        ///     unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing DipElementWorkflowStepViewModel......");
            }

            // The debug line above is written on every call, while this flag is set only once;
            // nothing else is released.
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion
    }
}
