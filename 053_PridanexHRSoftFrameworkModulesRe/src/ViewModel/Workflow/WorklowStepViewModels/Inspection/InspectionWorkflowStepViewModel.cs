/*
 * Drives the inspection step of a rework workflow. While the step is shown, it restarts the camera
 * at the live-mode frame rate, turns the vision box's processed images into a bindable bitmap, and
 * listens for viewer mode changes on the event aggregator. A rectangle selection drawn in the view
 * turns on the split-optic algorithm and switches the viewer to split live mode. It then passes
 * that mode to the companion view model and publishes it to other subscribers. OnNavigatedTo
 * subscribes and hooks the image handler after the camera restart, and OnNavigatedFrom undoes both
 * and disposes the instance; a version counter stops a late restart from hooking up after the step
 * was left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.UI.UI;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Inspection
{
    /// <summary>
    /// Receives viewer mode changes through HandleEvent only between the Subscribe call in
    /// OnNavigatedTo and the Unsubscribe call in OnNavigatedFrom.
    /// </summary>
    public class InspectionWorkflowStepViewModel : BaseWorkflowStepViewModel, IEventHandler<ViewerModeChangedEvent>
    {
        #region Fields

        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IPridanexCamera _pridanexRpcImageProcessing;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;

        private BitmapSource _currentImageSource;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _disposed;
        private SplitOpticViewerMode _viewerMode;
        /// <summary>
        /// Navigation token: each navigation to or from the step increments it. Example: entering
        /// sets it to 1 and starts the camera restart, leaving sets it to 2, and when the restart
        /// finishes the captured 1 no longer matches, so no image handler is attached.
        /// </summary>
        private volatile int _navigationVersion;

        #endregion

        #region Constructors

        public InspectionWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel,
                                               ICalnoMexControlManager calnoMexControlManager,
                                               IPridanexProfileEntity activeProfile,
                                               IEventAggregator eventAggregator,
                                               IPridanexCamera pridanexRPCImageProcessing,
                                               IPridanexSettingManager settingManager,
                                               IPridanexSystemBoardControlManager systemBoardControlManager) : base(
                                                                                                                sideBarViewModel)
        {
            _calnoMexControlManager = calnoMexControlManager;
            _eventAggregator = eventAggregator;
            _settingManager = settingManager;
            _systemBoardControlManager = systemBoardControlManager;

            _pridanexRpcImageProcessing = pridanexRPCImageProcessing;

            // The companion shares the same services, and this class forwards OnNavigatedTo,
            // OnNavigatedFrom and Dispose to it.
            AdditionalViewModel = new InspectionWorkflowStepAdditionalViewModel(activeProfile,
                                                                                _eventAggregator,
                                                                                _pridanexRpcImageProcessing,
                                                                                _settingManager,
                                                                                _systemBoardControlManager,
                                                                                _calnoMexControlManager);

            SelectionCompletedCommand =
                new DelegateCommand<IEnumerable<Rect>>(OnSelectionCompleted);
            // A new step starts in the plain live view; a rectangle selection or an incoming event
            // changes this later.
            ViewerMode = SplitOpticViewerMode.Live;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the current image source.
        /// </summary>
        /// <value>
        ///     The current image source.
        /// </value>
        public BitmapSource CurrentImageSource
        {
            get => _currentImageSource;
            set
            {
                _currentImageSource = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Command will be called by UI where user draw selection in image
        /// </summary>
        public DelegateCommand<IEnumerable<Rect>> SelectionCompletedCommand { get; }

        /// <summary>
        ///     Gets or sets the viewer mode.
        /// </summary>
        /// <value>
        ///     The viewer mode.
        /// </value>
        public SplitOpticViewerMode ViewerMode
        {
            get => _viewerMode;
            set => SetProperty(ref _viewerMode, value);
        }

        #endregion

        #region Methods

        public override void Dispose()
        {
            // Called from OnNavigatedFrom, so leaving the step ends this instance's use of the
            // companion view model.
            Dispose(true);
        }

        public void HandleEvent(ViewerModeChangedEvent @event)
        {
            if (@event == null)
            {
                return;
            }

            // The mode shown is taken from whichever publisher raised the event.
            ViewerMode = @event.SplitOpticMode;

            // Only a switch back to Live clears the split-optic flag; UseAlgorithms stays as it
            // was, and other modes change only the displayed mode.
            if (ViewerMode == SplitOpticViewerMode.Live)
            {
                _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = false;
            }
        }

        /// <summary>
        ///     Called when [navigated from] [the specified navigation context].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            // Bumping the token here makes an OnNavigatedTo still waiting on the camera restart
            // stop before it attaches the handler.
            _navigationVersion++;
            AdditionalViewModel.OnNavigatedFrom(null);
            // Unsubscribing stops HandleEvent from being called after the step is left.
            _eventAggregator.Unsubscribe(this);

            if (_calnoMexControlManager?.VisionBoxAdapter != null)
            {
                _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable -=
                    LiveImageAvailable;
            }

            // Dispose detaches the image handler again and disposes the companion. The _disposed
            // flag makes any later call a no-op, so the companion is disposed at most once.
            Dispose();

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Application is navigated away from inspection workflow step viewmodel.");
            }
        }

        /// <summary>
        ///     Called when [navigated to] [the specified navigation context].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Captures this navigation's token so it can be compared after the asynchronous
            // restart.
            var navigationVersion = ++_navigationVersion;

            _eventAggregator.Subscribe(this);

            var visionBoxSetting =
                _settingManager.GetSetting(Pridanex.HRSoft.Framework.UI.UI.Resources.SettingsKeys.VisionBox) as VisionBox;

            // Because of ConfigureAwait(false), the rest of this method may run on a thread-pool
            // thread rather than the UI thread.
            await SetFrameRate(visionBoxSetting.LiveMode.Common.FrameRate.MultiCam).ConfigureAwait(false);

            // Navigation may have left this step while the camera restarted.
            if (navigationVersion != _navigationVersion)
            {
                return;
            }

            // Raw frames are shown at first; algorithms are switched on only when the user
            // completes a selection.
            _calnoMexControlManager.VisionBoxAdapter.UseAlgorithms = false;
            _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable +=
                LiveImageAvailable;
            AdditionalViewModel.OnNavigatedTo(null);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Application is navigated to inspection workflow step viewmodel.");
            }
        }

        /// <summary>
        /// Restarts acquisition with the new rate: stop, set the rate, pause 200 ms, start. An
        /// InvalidOperationException from any of these steps is logged, and the whole sequence is
        /// run again after 300 ms, repeating until one run finishes. Other exception types are not
        /// caught here.
        /// </summary>
        private async Task SetFrameRate(int frameRate)
        {
            try
            {
                await _calnoMexControlManager.VisionBoxAdapter.PridanexCam.StopAcquisition()
                    .ConfigureAwait(false);
                _calnoMexControlManager.VisionBoxAdapter.PridanexCam.DeviceFrameRate =
                    frameRate;
                await Task.Delay(200).ConfigureAwait(false);
                await _calnoMexControlManager.VisionBoxAdapter.PridanexCam.StartAcquisition()
                    .ConfigureAwait(false);
            }
            catch (InvalidOperationException ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Unable to set camera frame rate!", ex);
                }

                await Task.Delay(300).ConfigureAwait(false);
                // The retry starts again from StopAcquisition, so a half-finished previous attempt
                // is stopped before the rate is set again.
                await SetFrameRate(frameRate).ConfigureAwait(false);
            }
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
                Logger.Debug("Disposing InspectionWorkflowStepViewmodel......");
            }

            // Guards the cleanup so that repeated calls from OnNavigatedFrom or outside callers
            // release the companion only once.
            if (!_disposed)
            {
                if (disposing)
                {
                    // The null checks let cleanup run even if the control manager or its adapter
                    // is missing.
                    if (_calnoMexControlManager?.VisionBoxAdapter != null)
                    {
                        _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable -=
                            LiveImageAvailable;
                    }

                    AdditionalViewModel.Dispose();
                }

                _disposed = true;
            }
        }

        private void LiveImageAvailable(object sender, ImageAvailableEventArgs e)
        {
            // The bitmap is converted on the thread that raised the event, so only the cheap
            // property assignment is marshaled to the UI thread.
            var bitmapSource = ImageHelper.CreateBitmapSourceFromBitmap(e.Bitmap);
            try
            {
                // BeginInvoke queues the assignment without waiting, so the camera's event thread
                // is not blocked by the UI.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                                                    {
                                                                        CurrentImageSource = bitmapSource;
                                                                    }));
            }
            catch (TaskCanceledException)
            {
                // Do nothing, because this is OK
            }
        }

        private void OnSelectionCompleted(IEnumerable<Rect> obj)
        {
            // The rectangles are stored before the flags are turned on, so the algorithm has the
            // new selection when it starts processing.
            _calnoMexControlManager.VisionBoxAdapter.SplitOpticAlgorithm.SetSplitOpticRectangles(obj);
            _calnoMexControlManager.VisionBoxAdapter.UseAlgorithms = true;
            _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = true;
            ViewerMode = SplitOpticViewerMode.SplitLive;
            // The companion's selector takes the new mode too (its setter publishes it as well),
            // so choosing the raw view again is a change that it publishes.
            ((InspectionWorkflowStepAdditionalViewModel)AdditionalViewModel).SplitOpticviewerMode = ViewerMode;
            // If the aggregator delivers this event back to this subscribed instance, HandleEvent
            // sets the same SplitLive mode and, because it is not Live, leaves the split-optic
            // flag on.
            _eventAggregator.Publish(new ViewerModeChangedEvent(ViewerMode));
        }

        #endregion
    }
}
