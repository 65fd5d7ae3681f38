/*
 * Drives a workflow step that shows the vision box adapter's processed images live and lets the
 * user pick rectangles that switch the viewer into split-optic mode. The constructor picks one of
 * two side-panel view models by the placement flag, and every navigation, image and disposal call
 * is passed on to whichever one it picked. OnNavigatedTo attaches the image handler and subscribes
 * to viewer mode events. OnNavigatedFrom detaches both and then disposes the step. A rectangle
 * size is loaded lazily from general data under one key and written back whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientBoard;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElementAndBoard
{
    /// <summary>
    ///     Represents the orientBoardAndElement workflowStepViewModel
    /// </summary>
    public class OrientElementAndBoardWorkflowStepViewModel : BaseWorkflowStepViewModel, IEventHandler<ViewerModeChangedEvent>
    {
        #region private fields

        /// <summary>
        /// General-data key under which the rectangle size is stored as a serialized string; both
        /// the load and the persist methods use it.
        /// </summary>
        private const string RECT_DB_KEY = "SplitOpticRectangleSize";
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexGeneralDataManager _generalDataManager;
        private readonly IPridanexMotionControlManager _motionControlManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        /// <summary>
        /// Latest converted frame from the adapter; it is only assigned from work queued on the UI
        /// dispatcher.
        /// </summary>
        private BitmapSource _currentImageSource;
        /// <summary>
        /// Set once the first cleanup has run, so later Dispose calls do nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// default(Size), a 0 by 0 size, marks the value as not loaded yet; the RectangleSize
        /// getter tests for it.
        /// </summary>
        private Size _rectangleSize;
        private bool _showInGui = true;
        private SplitOpticViewerMode _viewerMode;
        #endregion

        #region constructor

        /// <summary>
        ///     inits
        /// </summary>
        /// <param name="sideBarViewModel">The InfoSideBarArrangeViewModel</param>
        /// <param name="calnoMexControlManager">The calnoMexControlManager</param>
        /// <param name="activeProfile">The IPridanexProfileEntity</param>
        /// <param name="settingmanager">The settingmangement</param>
        /// <param name="eventAggregator">the eventAggregator</param>
        /// <param name="motionControlManager">The motionControlManager</param>
        /// <param name="systemBoardControlManager">The systemBoardControlManager</param>
        /// <param name="generalDataManager">The generalDataMangement</param>
        /// <param name="isPlacement">The indicator for the isplacement</param>
        public OrientElementAndBoardWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel, ICalnoMexControlManager calnoMexControlManager, IPridanexProfileEntity activeProfile, IPridanexSettingManager settingmanager, IEventAggregator eventAggregator, IPridanexMotionControlManager motionControlManager, IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexGeneralDataManager generalDataManager, bool isPlacement) : base(sideBarViewModel)
        {
            _calnoMexControlManager = calnoMexControlManager;
            _generalDataManager = generalDataManager;
            _settingManager = settingmanager;
            _eventAggregator = eventAggregator;
            _motionControlManager = motionControlManager;
            _systemBoardControlManager = systemBoardControlManager;
            // Both side panels get the same managers, except that only the placement panel also
            // gets the general data manager.
            if (isPlacement)
            {
                AdditionalViewModel = new OrientElementAndBoardParameterAdditionalViewModel(_calnoMexControlManager, activeProfile, _eventAggregator, _motionControlManager, _settingManager, _systemBoardControlManager, _generalDataManager);
            }
            else
            {
                AdditionalViewModel = new OrientBoardWithVisionBoxAdditionalViewModel(_calnoMexControlManager, activeProfile, _eventAggregator, _motionControlManager, _settingManager, _systemBoardControlManager);
            }
            
            // The view sends its selected rectangles through this command; the step always starts
            // in Live mode before any selection.
            SelectionCompletedCommand = new DelegateCommand<IEnumerable<Rect>>(OnSelectionCompleted);
            ViewerMode = SplitOpticViewerMode.Live;
        }

        #endregion

        #region public properties

        /// <summary>
        ///     gets or sets the CurrentImageSource
        /// </summary>
        public BitmapSource CurrentImageSource
        {
            get => _currentImageSource;
            set => SetProperty(ref _currentImageSource, value);
        }

        /// <summary>
        ///     gets or sets the rectangle size
        /// </summary>
        public Size RectangleSize
        {
            get
            {
                // Lazy load: while the field equals default(Size), every read queries the database
                // again. If nothing is stored, or a stored 0 by 0 size is read back, the next read
                // queries again too.
                if (_rectangleSize == default(Size))
                    _rectangleSize = LoadRectangleSizeFromDB();

                return _rectangleSize;
            }
            set
            {
                // Setting an equal size returns early, so no database write happens. Otherwise
                // SetProperty updates the field before the persist method serializes it.
                if (_rectangleSize == value)
                    return;

                SetProperty(ref _rectangleSize, value);
                PersistRectangleSizeInDB();
            }
        }

        /// <summary>
        ///     Gets th SelectionCompletedCommand
        /// </summary>
        public DelegateCommand<IEnumerable<Rect>> SelectionCompletedCommand { get; }

        /// <summary>
        ///     Gets or sets the viewer mode
        /// </summary>
        public SplitOpticViewerMode ViewerMode
        {
            get => _viewerMode;
            set => SetProperty(ref _viewerMode, value);
        }

        #endregion
        #region public methods 
        /// <summary>
        ///     Disposes this view
        /// </summary>
        public override void Dispose()
        {
            // Runs the managed cleanup path; OnNavigatedFrom also calls this.
            Dispose(true);
        }

        /// <summary>
        ///     Handles viewer mode changed event
        /// </summary>
        /// <param name="event">
        /// The <see cref="ViewerModeChangedEvent"/>
        /// </param>
        public void HandleEvent(ViewerModeChangedEvent @event)
        {
            // Null events are ignored, so the mode stays as it was.
            if (@event == null)
                return;

            ViewerMode = @event.SplitOpticMode;
            // Only a switch back to Live turns split optic off on the adapter. Any other mode
            // leaves the flag as it is; OnSelectionCompleted is what sets it to true.
            if (ViewerMode == SplitOpticViewerMode.Live)
                _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = false;
        }

        /// <summary>
        ///     The method implement the NavigatedFrom
        /// </summary>
        /// <param name="navigationContext">The navigationContext</param>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            // Stops frames from updating CurrentImageSource and stops mode events from reaching
            // HandleEvent while the step is not shown.
            _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable -= LiveImageAvailable;
            _eventAggregator.Unsubscribe(this);

            _showInGui = false;
            // The side panel gets a null context, both here and in OnNavigatedTo.
            AdditionalViewModel.OnNavigatedFrom(null);

            // Each navigation away disposes the step, including its side panel; the _disposed flag
            // makes any later disposal a no-op.
            Dispose();
            if (Logger.IsDebugEnabled)
                Logger.Debug("Application is navigated away from OrientElementAndBoardWorkflowStepViewModel");
        }

        /// <summary>
        ///     The method implement the NavigatedTo
        /// </summary>
        /// <param name="navigationContext">The navigationContext</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Undone by OnNavigatedFrom and by Dispose(true), which both remove this handler.
            _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable += LiveImageAvailable;
            _eventAggregator.Subscribe(this);

            _showInGui = true;
            // The side panel is activated after this step's own handler and subscription are in
            // place.
            AdditionalViewModel.OnNavigatedTo(null);
            if (Logger.IsDebugEnabled)
                Logger.Debug("Application is navigated to OrientElementAndBoardWorkflowStepViewModel");
        }

        /// <summary>
        ///     Disposes
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Disposing OrientElementAndBoardWorkflowStepViewModel......");
            if (!_disposed)
            {
                if (disposing)
                {
                    // The side panel is disposed before the image handler is removed.
                    AdditionalViewModel.Dispose();
                    _showInGui = false;

                    // Removing the handler here as well covers disposal that happens without a
                    // navigation away.
                    _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable -= LiveImageAvailable;
                }

                // Set whatever the disposing argument is, so a call with false still blocks the
                // managed cleanup later.
                _disposed = true;
            }
        }
        #endregion
        #region private Methods

        private void LiveImageAvailable(object sender, ImageAvailableEventArgs e)
        {
            // The bitmap is converted on the thread that raised the event. Only assigning the
            // property is queued to the UI thread.
            var bitmapToDisplay = ImageHelper.CreateBitmapSourceFromBitmap(e.Bitmap);
            try
            {
                // BeginInvoke queues the assignment and returns at once. If there is no current
                // Application or dispatcher, the null-conditional calls skip it and the frame is
                // dropped.
                Application.Current?.Dispatcher?.BeginInvoke((Action) (() =>
                {

                    CurrentImageSource = bitmapToDisplay;
                }));
            }

            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        ///     Load the rectangle from db
        /// </summary>
        private Size LoadRectangleSizeFromDB()
        {
            // A missing record, or a null or blank string value, gives default(Size), so the
            // getter will try again on its next read.
            var generalData = _generalDataManager.GetGeneralData(RECT_DB_KEY);

            if (!string.IsNullOrWhiteSpace(generalData?.StringValue))
                return SerializationHelper.Deserialize<Size>(generalData.StringValue);
            return default(Size);
        }

        /// <summary>
        ///     Method to handle the selection completed event
        /// </summary>
        /// <param name="obj">the list 1 & 2 means VisionBox and 3 & 4 means splitoptic</param>
        private void OnSelectionCompleted(IEnumerable<Rect> obj)
        {
            // Only a List<Rect> with at least four entries is accepted. For example, an array of
            // four rects, or a list of three, returns here and leaves the adapter and the mode
            // unchanged.
            if (!(obj is List<Rect> rectangles) || rectangles.Count < 4)
                return;

            // The rectangles are handed to the split-optic algorithm before algorithms and split
            // optic are switched on, so the algorithm already has them when enabled.
            _calnoMexControlManager.VisionBoxAdapter.SplitOpticAlgorithm.SetSplitOpticRectangles(rectangles);
            _calnoMexControlManager.VisionBoxAdapter.UseAlgorithms = true;
            _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = true;
            // The new mode is set locally first, then given to the side panel, then published.
            ViewerMode = SplitOpticViewerMode.SplitLive;
            // The side panel's selector takes the new mode too (its setter publishes it as well),
            // so choosing the raw view again is a change that it publishes.
            if (AdditionalViewModel is OrientElementAndBoardParameterAdditionalViewModel parameterViewModel)
                parameterViewModel.SplitOpticviewerMode = ViewerMode;
            else
                ((OrientBoardWithVisionBoxAdditionalViewModel)AdditionalViewModel).SplitOpticviewerMode = ViewerMode;
            // Publishes SplitLive to subscribers of ViewerModeChangedEvent.
            _eventAggregator.Publish(new ViewerModeChangedEvent(ViewerMode));
        }

        /// <summary>
        ///     Persists the changes for the rectangle size in db
        /// </summary>
        private void PersistRectangleSizeInDB()
        {
            var generalData = _generalDataManager.GetGeneralData(RECT_DB_KEY);

            // A new record is created only when none exists under the key. Key and DataType are
            // rewritten on every save either way.
            if (generalData == null)
                generalData = _generalDataManager.CreateGeneralData();

            generalData.DataType = typeof(Size).ToString();
            generalData.Key = RECT_DB_KEY;
            // Serializes the field instead of the property, so the getter's lazy database load is
            // not triggered while saving.
            generalData.StringValue = SerializationHelper.Serialize(_rectangleSize);

            _generalDataManager.Save(generalData);
            if (Logger.IsDebugEnabled)
                Logger.Debug("The changes to the rectangle size are saved into db in OrientElementAndBoardWorkflowStepViewModel .");
        }
        #endregion
    }
}
