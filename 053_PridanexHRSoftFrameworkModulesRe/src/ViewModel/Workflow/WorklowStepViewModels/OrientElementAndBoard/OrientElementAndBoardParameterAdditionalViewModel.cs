/*
 * Backs the extra parameter panel of the orient-element-and-board step: it holds the vision box
 * LED intensities, a focus offset for the pipette motor, and the image processing values written
 * into the vision box adapter. The constructor reads LED levels and the drive step size from
 * settings, then builds the nested ImageProcessingParameterViewModel and applies the profile's
 * thresholds. On navigation in, the stored focus offset is loaded from general data and the
 * pipette is moved by it. The drive commands then change the offset step by step, and on
 * navigation out the offset is saved back under the same key. While shown, it listens for image
 * acquisition changes to switch the LEDs on or off.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;


namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElementAndBoard
{
    public class OrientElementAndBoardParameterAdditionalViewModel : BaseWorkflowStepAdditionalViewModel, IEventHandler<PridanexVisionBoxImageAquisitionChangedEvent>
    {
        #region Private fields
        
        /// <summary>
        /// Key under which the focus offset is read and written through the general data manager;
        /// GetMotorOffsetForFocus and SaveMotorOffsetForFocus both use it, so changing it leaves
        /// earlier saved values unread.
        /// </summary>
        private const string MOTOROFFSETFORPIXELSHIFT = "MotorOffsetForFocus";
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IPridanexMotionControlManager _pridanexMotionControlManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexGeneralDataManager _generalDataManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private IPridanexProfileEntity _activeProfile;
        private ICommand _driveDownCommand;
        private ICommand _driveUpCommand;
        /// <summary>
        /// Accumulated focus offset, raised by drive up and lowered by drive down by
        /// motorUpDownDriveResolution each time, and saved as a string on navigation away.
        /// </summary>
        private int _focusOffset;
        /// <summary>
        /// Intensities are kept on a 0 to 10 scale and multiplied by 10 when sent to the LEDs, so
        /// the default 9 is sent as 90 unless settings override it.
        /// </summary>
        private int _greenLightIntensity = 9;
        private ImageProcessingParameterViewModel _imageProcessingParameterViewModel;
        private int _redLightIntensity = 9;
        private SplitOpticViewerMode _splitOpticViewerMode;
        /// <summary>
        /// Set from PridanexVisionBoxImageAquisitionChangedEvent; while false, the intensity
        /// setters only store the new value and send nothing to the LEDs.
        /// </summary>
        private bool _visionBoxActive = true;
        /// <summary>
        /// Step size shared by both drive commands; it stays 0 if the HRSoft2 common setting is
        /// missing, and the first drive command then replaces it with 100.
        /// </summary>
        private int motorUpDownDriveResolution;
        #endregion
        #region Constructor

        /// <summary>
        ///     Creates the OrientElementAndBoardParameterAdditionalViewModel
        /// </summary>
        /// <param name="calnoMexControlManager">The CalnoMexControlManager</param>
        /// <param name="activeProfile">The ActiveProfile</param>
        /// <param name="eventAggregator">The EventAggregator</param>
        /// <param name="pridanexMotionControlManager">The PridanexMotionControlManager</param>
        /// <param name="settingManager">The settingManager</param>
        /// <param name="systemBoardControlManager">The systemBoardControlManager</param>
        /// <param name="generalDataManager">The generalDataManager</param>
        public OrientElementAndBoardParameterAdditionalViewModel(ICalnoMexControlManager calnoMexControlManager, IPridanexProfileEntity activeProfile, IEventAggregator eventAggregator, IPridanexMotionControlManager pridanexMotionControlManager, IPridanexSettingManager settingManager, 
            IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexGeneralDataManager generalDataManager)
        {
            ActiveProfile = activeProfile;
            _eventAggregator = eventAggregator;
            _calnoMexControlManager = calnoMexControlManager;
            _pridanexMotionControlManager = pridanexMotionControlManager;
            _settingManager = settingManager;
            _systemBoardControlManager = systemBoardControlManager;
            _generalDataManager = generalDataManager;
            // Settings are read first so the intensity fields hold their configured values.
            // InitParameters must run after the nested view model is created, because it writes
            // ImageProcessingParameterViewModel.SplitOpticviewerMode when the profile has no image
            // processing parameters.
            InitSettingValues();
            ImageProcessingParameterViewModel = new ImageProcessingParameterViewModel(ActiveProfile, _settingManager, _systemBoardControlManager, _eventAggregator, calnoMexControlManager);
            InitParameters();
        }

        #endregion
        #region Public Properties
        
        /// <summary>
        ///     Indicates the active profile
        /// </summary>
        public IPridanexProfileEntity ActiveProfile
        {
            get => _activeProfile;
            set => SetProperty(ref _activeProfile, value);
        }

        /// <summary>
        ///     Drives the motor down
        /// </summary>
        public ICommand DriveDownCommand
        {
            get
            {
                if (_driveDownCommand == null)
                {
                    // Created on first access and cached, so every binding gets the same command
                    // instance.
                    _driveDownCommand = DelegateCommand.FromAsyncHandler(ExecuteDriveDownAsync);
                }

                return _driveDownCommand;
            }
        }

        /// <summary>
        ///     Drives the motor up
        /// </summary>
        public ICommand DriveUpCommand
        {
            get
            {
                if (_driveUpCommand == null)
                {
                    _driveUpCommand = DelegateCommand.FromAsyncHandler(ExecuteDriveUpAsync);
                }

                return _driveUpCommand;
            }
        }

        /// <summary>
        ///     The Focus Offset
        /// </summary>
        public int FocusOffset
        {
            get => _focusOffset;
            set => SetProperty(ref _focusOffset, value);
        }

        /// <summary>
        ///     Gets or sets the GreenLightIntensity
        /// </summary>
        public int GreenLightIntensity
        {
            get => _greenLightIntensity;

            set
            {
                // The early return avoids resending an unchanged level to the LEDs.
                if (_greenLightIntensity == value)
                    return;

                SetProperty(ref _greenLightIntensity, value);

                // Both channels are always sent together, so changing green also resends the
                // current red; with green 5 and red 9 the call gets 50 and 90. Wait blocks the
                // setter until the board call finishes.
                if (_visionBoxActive)
                    _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity*10, RedLightIntensity*10).Wait();
            }
        }

        /// <summary>
        ///     Indicates the ImageProcessingParameterViewModel
        /// </summary>
        public ImageProcessingParameterViewModel ImageProcessingParameterViewModel
        {
            get => _imageProcessingParameterViewModel;

            set => SetProperty(ref _imageProcessingParameterViewModel, value);
        }

        /// <summary>
        ///     Indicates the RedLightIntensity
        /// </summary>
        public int RedLightIntensity
        {
            get => _redLightIntensity;

            set
            {
                if (_redLightIntensity == value)
                    return;

                SetProperty(ref _redLightIntensity, value);

                // Same call as the green setter: both scaled levels are sent together, and the
                // setter blocks until the call ends.
                if (_visionBoxActive)
                    _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity*10, RedLightIntensity*10).Wait();
            }
        }

        /// <summary>
        ///     Sets the viewer mode
        /// </summary>
        public SplitOpticViewerMode SplitOpticviewerMode
        {
            get => _splitOpticViewerMode;
            set
            {
                if (_splitOpticViewerMode == value)
                    return;

                SetProperty(ref _splitOpticViewerMode, value);
                // Published so other listeners, such as
                // OrientElementAndBoardWorkflowStepViewModel, can follow the mode; because of the
                // check above, it is raised only when the value actually changes.
                _eventAggregator.Publish(new ViewerModeChangedEvent(_splitOpticViewerMode));
            }
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Disposes this VM
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        ///     Refreshes the light on
        /// </summary>
        /// <param name="event">The <see cref="PridanexVisionBoxImageAquisitionChangedEvent" /></param>
        public void HandleEvent(PridanexVisionBoxImageAquisitionChangedEvent @event)
        {
            if (@event == null)
                return;

            // The flag is stored first so later intensity changes follow the current acquisition
            // state.
            _visionBoxActive = @event.Active;
            // Active restores the current levels times 10; inactive turns both channels off with
            // zero levels.
            if (@event.Active)
                _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity*10, RedLightIntensity*10).Wait();
            else
                _systemBoardControlManager?.SetVisionBoxLedAsync(false, false, 0, 0).Wait();
        }

        /// <summary>
        ///     The method implement the navigation leaving event
        /// </summary>
        /// <param name="navigationContext">The nevigationContext</param>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Saves the current focus offset under MOTOROFFSETFORPIXELSHIFT, then stops receiving
            // acquisition events until the next OnNavigatedTo.
            SaveMotorOffsetForFocus();
            _eventAggregator.Unsubscribe(this);

            if (Logger.IsDebugEnabled)
                Logger.Debug("Application is navigated away from OrientBoardAndElementAdditionalViewmodel");
        }

        /// <summary>
        ///     The method implement the navigation entering event
        /// </summary>
        /// <param name="navigationContext">The nevigationContext</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each entry treats the vision box as active again, since acquisition events are not
            // received while navigated away.
            _visionBoxActive = true;
            _eventAggregator.Subscribe(this);
            // The offset must be loaded before the move below, which uses it.
            GetMotorOffsetForFocus();

            // Applies the stored offset with the same scaling and sign as drive up: an offset of
            // 200 gives (int)(-25.6 * 200) = -5120 microsteps, and a negative offset moves the
            // other way. Result blocks until the move completes, and its value is discarded.
            _ = _pridanexMotionControlManager.MovePipetteRelativeInMicrostepsSecureAsync((int)(-25.6 * FocusOffset)).Result;
            
            if (Logger.IsDebugEnabled)
                Logger.Debug("Application is navigated to OrientBoardAndElementAdditionalViewmodel");
        }
        #endregion
        #region Private Methods
        
        /// <summary>
        ///     Moves the motor down
        /// </summary>
        private async Task ExecuteDriveDownAsync()
        {
            // A missing or non-positive step size falls back to 100 and is kept for later calls.
            // With 100, the offset drops by 100 and the pipette moves +2560 microsteps.
            if (motorUpDownDriveResolution <= 0)
                motorUpDownDriveResolution = 100;

            // The offset is updated before the move is awaited, so it changes even if the move
            // then fails.
            FocusOffset -= motorUpDownDriveResolution;
            await _pridanexMotionControlManager.MovePipetteRelativeInMicrostepsSecureAsync((int)(25.6 * motorUpDownDriveResolution)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Moves the motor up
        /// </summary>
        private async Task ExecuteDriveUpAsync()
        {
            
            // Mirror of ExecuteDriveDownAsync: with a step of 100, the offset rises by 100 and the
            // move is -2560 microsteps, the opposite sign of drive down.
            if (motorUpDownDriveResolution <= 0)
                motorUpDownDriveResolution = 100;

            FocusOffset += motorUpDownDriveResolution;
            await _pridanexMotionControlManager.MovePipetteRelativeInMicrostepsSecureAsync((int)(-25.6 * motorUpDownDriveResolution)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Gets the motor offset and date
        /// </summary>
        private void GetMotorOffsetForFocus()
        {
            // A stored value that is not an integer string makes int.Parse throw; with no stored
            // entry, the offset resets to 0.
            if (_generalDataManager.GetGeneralData(MOTOROFFSETFORPIXELSHIFT) != null)
                FocusOffset = int.Parse(_generalDataManager.GetGeneralData(MOTOROFFSETFORPIXELSHIFT).StringValue);
            else
                FocusOffset = 0;
        }

        /// <summary>
        ///     Initialize the settings
        /// </summary>
        private void InitSettingValues()
        {
            // Both settings are optional. Without the HRSoft2 common section, the drive resolution
            // keeps its current value; without VisionBox light intensities, the LED defaults of 9
            // remain.
            var hsetting = _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;

            if (hsetting?.Common != null)
                motorUpDownDriveResolution = hsetting.Common.VisionBoxDriveResolutionInMicrometer;

            var vbsetting = _settingManager?.GetSetting(SettingsKeys.VisionBox) as VisionBox;

            if (vbsetting?.Common?.LightIntensity == null)
                return;

            var gLight = vbsetting.Common.LightIntensity.Green;
            var rLight = vbsetting.Common.LightIntensity.Red;
            // Levels are clamped to 0..100 and then divided by 10 with integer division, so 87
            // becomes 8 (sent as 80) and 150 becomes 10 (sent as 100).
            if (gLight > 100)
                gLight = 100;
            if (gLight < 0)
                gLight = 0;

            if (rLight > 100)
                rLight = 100;
            if (rLight < 0)
                rLight = 0;

            // The backing fields are written directly instead of through the properties, so no LED
            // command is sent during construction.
            if (_greenLightIntensity != gLight/10)
                _greenLightIntensity = gLight/10;

            if (_redLightIntensity != rLight/10)
                _redLightIntensity = rLight/10;
        }

        /// <summary>
        ///     Initialize the parameters
        /// </summary>
        private void InitParameters()
        {
            // Without profile image processing parameters, the adapter falls back to comparator
            // on, split optic off, both thresholds 0 and a live viewer. Otherwise split optic and
            // both thresholds come from the profile, and ShowOverlap decides UseComparator.
            if (ActiveProfile?.ImageProcessingParameter == null)
            {
                _calnoMexControlManager.VisionBoxAdapter.UseComparator = true;
                _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = false;
                ImageProcessingParameterViewModel.SplitOpticviewerMode = SplitOpticViewerMode.Live;

                _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdRed = 0;
                _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdGreen = 0;
            }
            else
            {
                _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = ActiveProfile.ImageProcessingParameter.SplitOpticEnabled;
                _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdGreen = ActiveProfile.ImageProcessingParameter.ThreshouldGreenLowerBoundary;
                _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdRed = ActiveProfile.ImageProcessingParameter.ThresholdRedLowerBoundary;
                _calnoMexControlManager.VisionBoxAdapter.UseComparator = ActiveProfile.ImageProcessingParameter.ShowOverlap;
            }
            if (Logger.IsDebugEnabled)
                Logger.Debug("Image processing parameters are initialized in orientBoardAndElementAdditionalViewmodel.");
        }

        /// <summary>
        ///     save the motor offset
        /// </summary>
        private void SaveMotorOffsetForFocus()
        {
            // Reuses the stored entry for the key when one exists and creates one otherwise, so
            // repeated saves update the same key.
            var generalData = _generalDataManager.GetGeneralData(MOTOROFFSETFORPIXELSHIFT);

            if (generalData == null)
                generalData = _generalDataManager.CreateGeneralData();

            generalData.StringValue = FocusOffset.ToString();
            generalData.Key = MOTOROFFSETFORPIXELSHIFT;
            _generalDataManager.Save(generalData);
            if (Logger.IsDebugEnabled)
                Logger.Debug("Motor offset values are saved into db when the application is navigated away from orientBoardAndElelmentAdditionalViewmodel.");
        }
        #endregion
    }
}
