/*
 * View model for the board-orientation step that drives a vision box. The constructor stores its
 * managers and then calls InitParameters, which copies image-processing parameters from the active
 * profile onto the vision box adapter. It then calls InitSettingValues, which loads the LED
 * intensities from the settings. Intensities are held on a 0–10 scale and sent to the hardware
 * multiplied by 10. While the view is navigated to, the class subscribes to vision-box acquisition
 * events, and a shared active flag decides whether intensity changes are pushed to the LEDs. Each
 * LED call blocks on Wait() until the asynchronous call finishes.
 */
using System;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using log4net;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientBoard
{
    public class OrientBoardWithVisionBoxAdditionalViewModel : BaseWorkflowStepAdditionalViewModel,
                                                               IEventHandler<PridanexVisionBoxImageAquisitionChangedEvent>
    {
        #region Field(s)

        private static readonly ILog           Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IPridanexMotionControlManager          _pridanexMotionControlManager;
        private readonly IEventAggregator                   _eventAggregator;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager     _systemBoardControlManager;
        private          IPridanexProfileEntity                 _activeProfile;
        /// <summary>
        /// Default of 9, so 90 is sent to the LED unless InitSettingValues finds a configured
        /// value.
        /// </summary>
        private          int                                _greenLightIntensity = 9;
        private          SplitOpticViewerMode               _splitOpticViewerMode;

        #endregion

        private int _redLightIntensity = 9;
        /// <summary>
        /// Gates every LED update made from the intensity setters, and is rewritten by HandleEvent
        /// and OnNavigatedTo.
        /// </summary>
        private bool _visionBoxActive = true;

        private          bool _disposed;
        #region Constructors and Destructors

        public OrientBoardWithVisionBoxAdditionalViewModel(ICalnoMexControlManager calnoMexControlManager,
                                                           IPridanexProfileEntity activeProfile,
                                                           IEventAggregator eventAggregator,
                                                           IPridanexMotionControlManager pridanexMotionControlManager,
                                                           IPridanexSettingManager settingManager,
                                                           IPridanexSystemBoardControlManager systemBoardControlManager)
        {
            // The event aggregator must be assigned before InitParameters runs, because that
            // method may set SplitOpticviewerMode, whose setter publishes through
            // _eventAggregator.
            _calnoMexControlManager = calnoMexControlManager;
            ActiveProfile                     = activeProfile;
            _eventAggregator                  = eventAggregator;
            _pridanexMotionControlManager         = pridanexMotionControlManager;
            _settingManager = settingManager;
            _systemBoardControlManager = systemBoardControlManager;
            InitParameters();
            InitSettingValues();
        }

        #endregion

        #region Properties

        public IPridanexProfileEntity ActiveProfile
        {
            get => _activeProfile;
            set => SetProperty(ref _activeProfile, value);
        }

        public int GreenLightIntensity
        {
            get => _greenLightIntensity;
            set
            {
                // Skipping equal values avoids a redundant blocking hardware call.
                if (_greenLightIntensity == value)
                {
                    return;
                }

                SetProperty(ref _greenLightIntensity, value);

                if (_visionBoxActive)
                {
                    // Both colours are sent together, scaled by 10; for example, green 7 and red 9
                    // become 70 and 90. When the manager is null, the whole chain, including Wait,
                    // is skipped.
                    _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity * 10, RedLightIntensity * 10).Wait();
                }
            }
        }

        public int RedLightIntensity
        {
            get => _redLightIntensity;
            set
            {
                if (_redLightIntensity == value)
                {
                    return;
                }

                SetProperty(ref _redLightIntensity, value);

                // Same update as the green setter, so changing either colour resends both current
                // values.
                if (_visionBoxActive)
                {
                    _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity * 10, RedLightIntensity * 10).Wait();
                }
            }
        }

        public SplitOpticViewerMode SplitOpticviewerMode
        {
            get => _splitOpticViewerMode;
            set
            {
                if (_splitOpticViewerMode == value)
                {
                    return;
                }

                // The field is stored before publishing, so subscribers that read back the
                // property see the new mode.
                SetProperty(ref _splitOpticViewerMode, value);
                _eventAggregator.Publish(new ViewerModeChangedEvent(_splitOpticViewerMode));
            }
        }

        #endregion

        #region Public Methods

        public override void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Dispose the view model
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing SpotElementWorkflowStepViewModel......");
            }

            // Logging above happens on every call; only the first call passes this guard.
            if(_disposed)
                return;
 
            _disposed = true;
        }
        public void HandleEvent(PridanexVisionBoxImageAquisitionChangedEvent @event)
        {
            // The flag is recorded first, so later intensity changes respect the new state.
            _visionBoxActive = @event.Active;

            // Active turns both LEDs on with the current intensities; inactive switches them off
            // with zero intensity.
            if (@event.Active)
            {
                _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity * 10, RedLightIntensity * 10).Wait();
            }
            else
            {
                _systemBoardControlManager?.SetVisionBoxLedAsync(false, false, 0, 0).Wait();
            }
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Unsubscribing here stops acquisition events from reaching this instance after the
            // view is left.
            _eventAggregator.Unsubscribe(this);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The flag is reset to true before subscribing, because it may still hold false from
            // an earlier visit.
            _visionBoxActive = true;
            _eventAggregator.Subscribe(this);
        }

        #endregion

        #region Methods

        private void InitParameters()
        {
            // With no profile or no parameter set, the adapter falls back to comparator on, split
            // optic off, live viewer mode and both thresholds zero.
            if (ActiveProfile?.ImageProcessingParameter == null)
            {
                _calnoMexControlManager.VisionBoxAdapter.UseComparator = true;
                _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = false;
                SplitOpticviewerMode                                              = SplitOpticViewerMode.Live;
                _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdRed   = 0.0;
                _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdGreen = 0.0;
            }
            else
            {
                // Both thresholds take the profile's lower boundaries, and the comparator follows
                // the profile's ShowOverlap flag.
                _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = ActiveProfile.ImageProcessingParameter.SplitOpticEnabled;
                _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdGreen =
                    ActiveProfile.ImageProcessingParameter.ThreshouldGreenLowerBoundary;
                _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdRed =
                    ActiveProfile.ImageProcessingParameter.ThresholdRedLowerBoundary;
                _calnoMexControlManager.VisionBoxAdapter.UseComparator = ActiveProfile.ImageProcessingParameter.ShowOverlap;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("All the image processing parameter for initialized for orient board with vision box work flow view model.");
            }
        }

        private void InitSettingValues()
        {
            // The "as" cast yields null for any other setting type, and the early return then
            // keeps the default intensities of 9.
            var setting = _settingManager?.GetSetting(SettingsKeys.VisionBox) as VisionBox;
            if (setting?.Common?.LightIntensity == null) return;

            var lightIntensityGreen = setting.Common.LightIntensity.Green;
            var lightIntensityRed = setting.Common.LightIntensity.Red;

            // Each configured value is clamped to 0–100 before scaling.
            if (lightIntensityGreen > 100)
            {
                lightIntensityGreen = 100;
            }

            if (lightIntensityGreen < 0)
            {
                lightIntensityGreen = 0;
            }

            if (lightIntensityRed > 100)
            {
                lightIntensityRed = 100;
            }

            if (lightIntensityRed < 0)
            {
                lightIntensityRed = 0;
            }

            // Integer division maps 0–100 onto 0–10; for example, 75 becomes 7 and is later sent
            // as 70. The fields are written directly, bypassing the setters, so construction
            // triggers no LED call and no property notification.
            if (_greenLightIntensity != lightIntensityGreen / 10)
            {
                _greenLightIntensity = lightIntensityGreen / 10;
            }

            if (_redLightIntensity != lightIntensityRed / 10)
            {
                _redLightIntensity = lightIntensityRed / 10;
            }
        }

        
        #endregion
    }
}
