/*
 * Binds a profile's image processing parameters to the UI: the green and red lower thresholds and
 * the overlap display mode. Each setter writes into the profile's ImageProcessingParameter and,
 * when an optional vision control manager supplies a comparator algorithm, copies the value to it.
 * Overlap changes are also broadcast through the event aggregator as an
 * ImageProcessingModeChangedEvent carrying the inverse of ShowOverlap. EnableThreasholdValues is
 * kept in step with ShowOverlap each time ShowOverlap is read.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel
{
    public class ImageProcessingParameterViewModel : BaseViewModel
    {
        #region +++   Constructor

        /// <summary>
        /// The last dependency is optional; every use of it goes through null-conditional access,
        /// so the view model works with only the profile side.
        /// </summary>
        public ImageProcessingParameterViewModel(
            IPridanexProfileEntity selectedProfile,
            IPridanexSettingManager settingManager,
            IPridanexSystemBoardControlManager systemBoardControlManager,
            IEventAggregator eventAggregator,
            ICalnoMexControlManager calnoMexControlManager = null)
        {
            _profile = selectedProfile;
            _eventAggregator = eventAggregator;
            _settingManager = settingManager;
            _systemBoardControlManager = systemBoardControlManager;
            _calnoMexControlManager = calnoMexControlManager;
            // Registers this instance with the aggregator as soon as construction completes.
            _eventAggregator.Subscribe(this);
        }

        #endregion

        #region +++   Properties

        public bool EnableThreasholdValues
        {
            get => _enableThreadsholdValues;
            set
            {
                _enableThreadsholdValues = value;
                OnPropertyChanged("EnableThreasholdValues");
            }
        }

        public short GreenThresholdValue
        {
            get
            {
                if (_profile == null || _profile.ImageProcessingParameter == null)
                    return 0;

                return _profile.ImageProcessingParameter.ThreshouldGreenLowerBoundary;
            }
            // Unlike the getter, the setter has no null guard, so a profile with an
            // ImageProcessingParameter must be present before this is written.
            set
            {
                _profile.ImageProcessingParameter.ThreshouldGreenLowerBoundary = value;
                OnPropertyChanged("GreenThresholdValue");

                // The value is forwarded to the comparator only when the whole chain can be
                // reached; otherwise only the profile changes.
                if (_calnoMexControlManager?.VisionBoxAdapter?.ComparatorAlgorithm?.ThresholdGreen != null)
                    _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdGreen = value;
            }
        }

        public short RedThresholdValue
        {
            get
            {
                if (_profile == null || _profile.ImageProcessingParameter == null)
                    return 0;

                return _profile.ImageProcessingParameter.ThresholdRedLowerBoundary;
            }
            // Has the same precondition and forwarding rule as the green threshold setter.
            set
            {
                _profile.ImageProcessingParameter.ThresholdRedLowerBoundary = value;
                OnPropertyChanged("RedThresholdValue");

                if (_calnoMexControlManager?.VisionBoxAdapter?.ComparatorAlgorithm?.ThresholdRed != null)
                    _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ThresholdRed = value;
            }
        }

        public bool ShowOverlap
        {
            get
            {
                // Reading this getter has side effects: besides returning the flag, it sets
                // EnableThreasholdValues to match and publishes a mode event each time.
                if (_profile == null || _profile.ImageProcessingParameter == null)
                    return false;

                if (_profile.ImageProcessingParameter.ShowOverlap)
                    EnableThreasholdValues = true;
                else
                    EnableThreasholdValues = false;

                // The event carries the inverse, so ShowOverlap true publishes false.
                _eventAggregator?.PublishAsync(new ImageProcessingModeChangedEvent(!_profile.ImageProcessingParameter.ShowOverlap));

                return _profile.ImageProcessingParameter.ShowOverlap;
            }
            set
            {
                // An unchanged value returns early, so nothing is notified, published or
                // forwarded.
                if (_profile.ImageProcessingParameter.ShowOverlap == value)
                    return;

                _profile.ImageProcessingParameter.ShowOverlap = value;
                OnPropertyChanged("ShowOverlap");

                // Evaluating !ShowOverlap runs the getter, which also syncs EnableThreasholdValues
                // and publishes its own event before this one is published.
                _eventAggregator?.PublishAsync(new ImageProcessingModeChangedEvent(!ShowOverlap));

                if (_calnoMexControlManager?.VisionBoxAdapter?.ComparatorAlgorithm != null)
                    _calnoMexControlManager.VisionBoxAdapter.ComparatorAlgorithm.ShowOverlap = value;
            }
        }

        public SplitOpticViewerMode SplitOpticviewerMode
        {
            get => _splitOpticviewerMode;
            // Uses the base class SetProperty to assign the backing field and notify.
            set => SetProperty(ref _splitOpticviewerMode, value);
        }

        #endregion

        #region +++   Memberfields

        /// <summary>
        /// May be null when the constructor's optional argument is omitted.
        /// </summary>
        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexProfileEntity _profile;
        /// <summary>
        /// Backing field for EnableThreasholdValues; besides direct writes, the ShowOverlap getter
        /// also updates it.
        /// </summary>
        private bool _enableThreadsholdValues;
        private bool _isSliderVisible;
        private IPridanexSettingManager _settingManager;
        private SplitOpticViewerMode _splitOpticviewerMode;
        private IPridanexSystemBoardControlManager _systemBoardControlManager;
        private VisionBox _visionBoxSetting;

        #endregion
    }
}
