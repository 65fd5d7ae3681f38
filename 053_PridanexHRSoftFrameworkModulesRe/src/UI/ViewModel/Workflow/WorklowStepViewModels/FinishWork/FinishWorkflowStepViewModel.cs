/*
 * Backs the screen shown when a rework finishes and offers two cached commands: one reopens the
 * profile selector, the other repeats the work. The repeat command reads the active profile's
 * process steps and supply type to choose between StartPlacing and StartSolder in the workflow
 * manager. Dispose only marks the instance as disposed and logs.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.FinishWork
{
    public class FinishWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        #region Properties

        private readonly IWorkflowManager _workflowManager;
        private readonly IPridanexProfileEntity _activePofile;
        private bool _disposed; // To detect redundant calls
        /// <summary>
        /// Typed as DelegateCommand, but exposed to bindings as ICommand.
        /// </summary>
        private DelegateCommand _profileSelectorCommand;
        private ICommand _repeatCommand;


        #endregion

        #region Constructor

        public FinishWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel, IWorkflowManager workflowManager, IUnityContainer unityContainer, IPridanexProfileEntity activeProfile)
            : base(sideBarViewModel)
        {
            _workflowManager = workflowManager;
            _activePofile = activeProfile;
        }

        #endregion

        #region Getter/Setter

        /// <summary>
        /// Both commands are created on first access and then reused for all later reads.
        /// </summary>
        public ICommand ProfileSelectorCommand
        {
            get
            {
                if (_profileSelectorCommand == null)
                {
                    _profileSelectorCommand = new DelegateCommand(ExecuteProfileSelectorCommand);
                }
                return _profileSelectorCommand;
            }
        }

        public ICommand RepeatCommand
        {
            get
            {
                if (_repeatCommand == null)
                {
                    _repeatCommand = new DelegateCommand(ExecuteRepeatCommand);
                }
                return _repeatCommand;
            }
        }

        #endregion

        #region Private Method

        private void ExecuteProfileSelectorCommand()
        {
            _workflowManager.ChangeWorkflowState(ReworkActionType.OpenProfileSelector);
        }

        /// <summary>
        /// Same decision as the cancel screen's repeat: pallet supply with Solder and without
        /// Contact goes to StartPlacing, for example Solder alone with Pallet, and every other
        /// combination goes to StartSolder.
        /// </summary>
        private void ExecuteRepeatCommand()
        {
            // Does nothing when there is no profile or no process steps.
            if (_activePofile?.ProcessSteps == null)
            {
                return;
            }

            if (!_activePofile.ProcessSteps.HasFlag(PridanexProcessSteps.Contact) &&
                _activePofile.ProcessSteps.HasFlag(PridanexProcessSteps.Solder) &&
                _activePofile.ComponentSupplyType == SupplyType.Pallet)
            {
                _workflowManager.ChangeWorkflowState(ReworkActionType.StartPlacing);
            }
            else
            {
                _workflowManager.ChangeWorkflowState(ReworkActionType.StartSolder);
            }
        }
        #endregion

        #region IDisposable Support

        #region IDisposable Support

        public override void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Logs on every call and otherwise only sets the flag once, since this class holds nothing
        /// that needs releasing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing FinishWorkflowStepViewModel......");
            }

            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }


        #endregion

        #region Logger

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
