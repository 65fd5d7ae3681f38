/*
 * Step view model for preparing inspection. It hands the side bar view model to the base class and
 * holds only a logger and a disposed flag.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.PrepareInspection
{
    public class PrepareInspectionWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _disposed;

        public PrepareInspectionWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeProfile) : base(sideBarViewModel)
        {
        }

        /// <summary>
        /// Public here, unlike the protected overloads in the other step view models. It logs at
        /// debug level and sets the flag once; later calls only log again.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing PrepareInspectionWorkflowStepViewModel......");
            }
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        public override void Dispose()
        {
            Dispose(true);
        }
    }
}
