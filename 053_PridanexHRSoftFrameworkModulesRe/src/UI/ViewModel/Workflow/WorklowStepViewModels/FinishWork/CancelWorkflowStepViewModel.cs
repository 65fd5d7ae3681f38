/*
 * Backs the screen shown after a rework is cancelled and offers commands that move the workflow on
 * by calling IWorkflowManager.ChangeWorkflowState. Each command is created on first access and
 * cached. Both repeat commands check the active profile: a pallet-supplied profile that solders
 * without a contact step goes to StartPlacing, otherwise RepeatCommand goes to StartSolder and
 * RepeatLastStepCommand to RedoLastStep. IsNormallyCancelled is a bindable flag that the
 * constructor sets to true.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.FinishWork
{
    public class CancelWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        #region Properties

        private readonly IPridanexProfileEntity _activePofile;
        private readonly IWorkflowManager _workflowManager;
        private readonly IUnityContainer _unityContainer;
        /// <summary>
        /// Raises change notification through SetProperty; only the constructor in this class
        /// assigns it.
        /// </summary>
        private bool _isNormallyCancelled;
        private ICommand _profileSelectorCommand;
        private ICommand _repeatCommand;
        private ICommand _repeatLastStepCommand;

        #endregion

        #region Constructor

        public CancelWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel, IWorkflowManager workflowManager, IUnityContainer unityContainer, IPridanexProfileEntity activeProfile)
            : base(sideBarViewModel)
        {
            _workflowManager = workflowManager;
            _unityContainer = unityContainer;
            _activePofile = activeProfile;

            IsNormallyCancelled = true;
        }
        #endregion

        #region Getter/Setter
        public bool IsNormallyCancelled
        {
            get { return _isNormallyCancelled; }
            set
            {
                SetProperty(ref _isNormallyCancelled, value);
            }
        }

        /// <summary>
        /// Each command is created once on first access, so bindings keep receiving the same
        /// instance.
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

        public ICommand RepeatLastStepCommand
        {
            get
            {
                if (_repeatLastStepCommand == null)
                {
                    _repeatLastStepCommand = new DelegateCommand(ExecuteRepeatLastStepCommand);
                }
                return _repeatLastStepCommand;
            }
        }
        #endregion

        #region IDisposable Support

        private bool _disposed; // To detect redundant calls

        public override void Dispose()
        {
            Dispose(true);
        }
        
        /// <summary>
        /// Only sets the disposed flag; there is nothing to release, and each call still writes a
        /// debug log line.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing CancelWorkflowStepViewModel......");
            }

            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion

        #region Private Member

        private void ExecuteProfileSelectorCommand()
        {
            _workflowManager.ChangeWorkflowState(ReworkActionType.OpenProfileSelector);
        }

        private void ExecuteRepeatCommand()
        {
            // Without a profile or process steps the command does nothing and the workflow state
            // stays as it is.
            if (_activePofile?.ProcessSteps == null)
            {
                return;
            }

            // For example, ProcessSteps = Solder with Pallet supply goes to StartPlacing, while
            // Contact | Solder, or Solder without Pallet supply, goes to StartSolder.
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

        /// <summary>
        /// Uses the same placing check as ExecuteRepeatCommand and differs only in falling back to
        /// RedoLastStep instead of StartSolder.
        /// </summary>
        private void ExecuteRepeatLastStepCommand()
        {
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

                _workflowManager.ChangeWorkflowState(ReworkActionType.RedoLastStep);
            }
        }

        #endregion
        #region Logger
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
