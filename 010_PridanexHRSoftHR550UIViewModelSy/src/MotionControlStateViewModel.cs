/*
 * Turns a motion-control state object into four display items (connection, heating head movement,
 * pipette movement, referencing) and two firmware version strings for a system status view. The
 * constructor builds the items and fills them from the current state, and only then subscribes to
 * the state's PropertyChanged, so the first values exist before any event arrives. Each item gets
 * an enabled flag, an icon name, a localization key and the text looked up for that key. A change
 * of the connection flag refreshes everything, including the version strings, while each motor or
 * referencing change refreshes just its own item.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.SystemStatus;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Pridanex.HRSoft.HR550.UI.ViewModel.SystemStatus
{
    /// <summary>
    /// Mirrors IPridanexMotionControlState into four status items and two firmware version strings.
    /// It refreshes them whenever the state object raises PropertyChanged.
    /// </summary>
    public class MotionControlStateViewModel : BaseViewModel
    {
        /// <summary>
        /// Only passed on to each created StateItemViewModel; this class raises nothing on it
        /// itself.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Backing fields for the version strings: empty while disconnected, and null if the state
        /// reports no version object while connected.
        /// </summary>
        private string _firmwareVersionMainController;
        private string _firmwareVersionXmosController;

        public MotionControlStateViewModel(ILocalizationService localizationService,
                                           IPridanexMotionControlState motionControlState,
                                           IEventAggregator eventAggregator)
        {
            _localizationService = localizationService;
            MotionControlState = motionControlState;
            _eventAggregator = eventAggregator;

            // Creates the four items and already fills them, version strings included, through
            // ConnectedStateChanged and UpdateStates; the items must exist before any handler or
            // update touches them.
            CreateViewModels();


            // Initial the version numbers
            SetMotionControlParameters();

            // Subscribing last means no handler can run against items that have not been created
            // yet.
            MotionControlState.PropertyChanged += MotionControlStateChangedEventHandler;
        }

        /// <summary>
        /// The finalizer is the only place in this class that detaches the handler from the state
        /// object.
        /// </summary>
        ~MotionControlStateViewModel()
        {
            MotionControlState.PropertyChanged -= MotionControlStateChangedEventHandler;
        }

        public StateItemViewModel ConnectedStateViewModel { get; private set; }

        public string FirmwareVersionMainController
        {
            get { return _firmwareVersionMainController; }
            set { SetProperty(ref _firmwareVersionMainController, value); }
        }

        public string FirmwareVersionXmosController
        {
            get { return _firmwareVersionXmosController; }
            set { SetProperty(ref _firmwareVersionXmosController, value); }
        }

        public StateItemViewModel HeatingHeadMovementStateViewModel { get; private set; }

        public StateItemViewModel IsReferencedStateViewModel { get; private set; }

        public IPridanexMotionControlState MotionControlState { get; }

        public StateItemViewModel PipetteMovementStateViewModel { get; private set; }

        /// <summary>
        /// Sets the connection item from the Connected flag, for example Connected false gives
        /// DisconnectedIcon, DisconnectedKey and its localized text, and then calls UpdateStates so
        /// the other three items and the firmware versions are recomputed for the new connection.
        /// </summary>
        private void ConnectedStateChanged()
        {
            ConnectedStateViewModel.StateEnabled = MotionControlState.Connected;

            if (MotionControlState.Connected)
            {
                ConnectedStateViewModel.IconName = "ConnectedIcon";
                ConnectedStateViewModel.StateKey = "ConnectedKey";
                // StateKey is assigned before State because the displayed text is looked up with
                // that key.
                ConnectedStateViewModel.State = _localizationService.GetStringByKey(ConnectedStateViewModel.StateKey);
            }
            else
            {
                ConnectedStateViewModel.IconName = "DisconnectedIcon";
                ConnectedStateViewModel.StateKey = "DisconnectedKey";
                ConnectedStateViewModel.State = _localizationService.GetStringByKey(ConnectedStateViewModel.StateKey);
            }

            UpdateStates();
        }

        /// <summary>
        /// Each item is created with its own name key; the calls that follow fill all four items,
        /// so UpdateStates runs twice here, once inside ConnectedStateChanged and once directly.
        /// </summary>
        private void CreateViewModels()
        {
            ConnectedStateViewModel = new StateItemViewModel("ConnectionStateNameKey", _localizationService, _eventAggregator);
            HeatingHeadMovementStateViewModel = new StateItemViewModel("HeatingHeadMovementStateNameKey", _localizationService, _eventAggregator);
            PipetteMovementStateViewModel = new StateItemViewModel("PipetteMovementStateNameKey", _localizationService, _eventAggregator);
            IsReferencedStateViewModel = new StateItemViewModel("IsReferencedStateNameKey", _localizationService, _eventAggregator);

            ConnectedStateChanged();
            UpdateStates();
        }

        /// <summary>
        /// The heating head and pipette items share the MovementKey and NoMovementKey texts and
        /// differ only in their icons.
        /// </summary>
        private void HeatingHeadMovementStateChanged()
        {
            HeatingHeadMovementStateViewModel.StateEnabled = MotionControlState.IsHeatingHeadMotorActive;

            if (MotionControlState.IsHeatingHeadMotorActive)
            {
                HeatingHeadMovementStateViewModel.IconName = "HeatingHeadMovementIcon";
                HeatingHeadMovementStateViewModel.StateKey = "MovementKey";
                HeatingHeadMovementStateViewModel.State = _localizationService.GetStringByKey(HeatingHeadMovementStateViewModel.StateKey);
            }
            else
            {
                HeatingHeadMovementStateViewModel.IconName = "HeatingHeadNoMovementIcon";
                HeatingHeadMovementStateViewModel.StateKey = "NoMovementKey";
                HeatingHeadMovementStateViewModel.State = _localizationService.GetStringByKey(HeatingHeadMovementStateViewModel.StateKey);
            }
        }

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1122:UseStringEmptyForEmptyStrings", Justification = "Reviewed. Suppression is OK here.")]
        private void IsReferencedStateChanged()
        {
            // StateEnabled follows the flag directly, so an unreferenced state shows as disabled
            // with MotorStopIcon and NotReferencedKey.
            IsReferencedStateViewModel.StateEnabled = MotionControlState.IsReferenced;

            if (MotionControlState.IsReferenced)
            {
                IsReferencedStateViewModel.IconName = "UpAndDownIcon";
                IsReferencedStateViewModel.StateKey = "ReferencedKey";
                IsReferencedStateViewModel.State = _localizationService.GetStringByKey(IsReferencedStateViewModel.StateKey);
            }
            else
            {
                IsReferencedStateViewModel.IconName = "MotorStopIcon";
                IsReferencedStateViewModel.StateKey = "NotReferencedKey";
                IsReferencedStateViewModel.State = _localizationService.GetStringByKey(IsReferencedStateViewModel.StateKey);
            }
        }

        /// <summary>
        /// Dispatches by property name; any other name, including the version properties, is
        /// ignored, so the firmware versions are refreshed only at construction or after a
        /// Connected change. A null or empty property name matches no case and updates nothing.
        /// </summary>
        private void MotionControlStateChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Connected":
                    //Update the numbers because the controller could changed
                    ConnectedStateChanged();
                    break;

                case "IsPipetteMotorActive":
                    PipetteMovementStateChanged();
                    break;

                case "IsHeatingHeadMotorActive":
                    HeatingHeadMovementStateChanged();
                    break;

                case "IsReferenced":
                    IsReferencedStateChanged();
                    break;
            }
        }

        private void PipetteMovementStateChanged()
        {
            PipetteMovementStateViewModel.StateEnabled = MotionControlState.IsPipetteMotorActive;

            if (MotionControlState.IsPipetteMotorActive)
            {
                PipetteMovementStateViewModel.IconName = "PipetteMovementIcon";
                PipetteMovementStateViewModel.StateKey = "MovementKey";
                PipetteMovementStateViewModel.State = _localizationService.GetStringByKey(PipetteMovementStateViewModel.StateKey);
            }
            else
            {
                PipetteMovementStateViewModel.IconName = "PipetteNoMovementIcon";
                PipetteMovementStateViewModel.StateKey = "NoMovementKey";
                PipetteMovementStateViewModel.State = _localizationService.GetStringByKey(PipetteMovementStateViewModel.StateKey);
            }
        }

        /// <summary>
        /// While connected, each version is the text from its ToString, or null when the state has
        /// no version object; while disconnected both are cleared to empty strings.
        /// </summary>
        private void SetMotionControlParameters()
        {
            if (MotionControlState.Connected)
            {
                FirmwareVersionMainController = MotionControlState?.VersionMainController?.ToString();
                FirmwareVersionXmosController = MotionControlState?.VersionXmosController?.ToString();
            }
            else
            {
                FirmwareVersionMainController = string.Empty;
                FirmwareVersionXmosController = string.Empty;
            }
        }

        /// <summary>
        /// Recomputes the three items other than connection and then the version strings; it leaves
        /// the connection item alone, which lets ConnectedStateChanged call it without looping
        /// back.
        /// </summary>
        private void UpdateStates()
        {
            PipetteMovementStateChanged();
            HeatingHeadMovementStateChanged();
            IsReferencedStateChanged();
            SetMotionControlParameters();
        }
    }
}
