/*
 * Step view model for moving the tray to the centre. It only passes the side bar view model to its
 * base, and its disposal does nothing beyond logging and setting a flag.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.MoveTrayToCenter
{
    public class MoveTrayInCenterWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
       #region Field(s)

        /// <summary>
        /// The logger is keyed to the declaring type, so its output can be filtered by class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructor(s)

        public MoveTrayInCenterWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel,
                                                     IPridanexProfileEntity activeProfile)
            : base(sideBarViewModel)
        {
        }

        #endregion

        #region Public Method(s)

        public void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing MoveTrayInCenterWorkflowStepViewModel......");
            }

            // The message above is logged on every call, but only the first call reaches the flag
            // assignment.
            if (_disposed)
                return;

            _disposed = true;
        }

        private                 bool                 _disposed;
        /// <summary>
        /// Always forwards with true, so the parameterless override and the overload share one
        /// path.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
