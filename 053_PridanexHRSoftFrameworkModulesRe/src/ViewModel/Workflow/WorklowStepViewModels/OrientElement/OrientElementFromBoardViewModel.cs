/*
 * Step view model for the orient-element-from-board workflow step. It passes the side bar view
 * model to the base class and keeps no other state besides a logger and a disposed flag. Disposal
 * is a two-stage pattern that only logs and records that it ran.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElement
{
    public class OrientElementFromBoardViewModel : BaseWorkflowStepViewModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _disposed;
        
        public OrientElementFromBoardViewModel(InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeprofil) : base(sideBarViewModel)
        {
        }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Each call writes the debug message, and the first call sets the flag. Later calls change
        /// nothing else, and nothing else is released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing OrientElementFromBoardViewModel......");
            }
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
