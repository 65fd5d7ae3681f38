/*
 * Drives a workflow step that shows processed vision-box images and lets the user select
 * rectangles for split-optic viewing. While the step is shown, between OnNavigatedTo and
 * OnNavigatedFrom, it subscribes to the event aggregator and to the adapter's
 * ProcessedImageAvailable event. Each frame becomes a BitmapSource that is assigned on the UI
 * dispatcher. A completed selection, passed as a List of at least four rectangles, configures the
 * adapter's split-optic algorithm, switches to SplitLive and publishes the mode. A rectangle size
 * is loaded lazily from general data and saved back under one key, and leaving the step disposes
 * this view model and its companion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.Desolder
{
  public class UseVisionBoxFordesolderWorkflowStepViewModel : BaseWorkflowStepViewModel,
                                                              IEventHandler<ViewerModeChangedEvent>
  {
    /// <summary>
    /// Key of the general-data record that holds the serialized rectangle size; both loading and
    /// persisting look the record up by it.
    /// </summary>
    private const string RECT_DB_KEY = "SplitOpticRectangleSize";

    private readonly ICalnoMexControlManager _calnoMexControlManager;
    private readonly IEventAggregator _eventAggregator;
    private readonly IPridanexGeneralDataManager _generalDataManager;
    private readonly IPridanexMotionControlManager _motionControlManager;
    private readonly IPridanexSettingManager _settingManager;
    private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;

    private BitmapSource _currentImageSource;

    /// <summary>
    /// Makes Dispose(bool) run its cleanup once, because OnNavigatedFrom already calls Dispose and
    /// a host may call it again.
    /// </summary>
    private bool _disposed;

    private Size _rectangleSize;

    private bool _showInGui = true;

    private SplitOpticViewerMode _viewerMode;

    public UseVisionBoxFordesolderWorkflowStepViewModel(
      InfoSideBarArrangeViewModel sideBarViewModel,
      ICalnoMexControlManager calnoMexControlManager,
      IPridanexProfileEntity activeProfile,
      IPridanexSettingManager settingmanager,
      IEventAggregator eventAggregator,
      IPridanexMotionControlManager motionControlManager,
      IPridanexSystemBoardControlManager systemBoardControlManager,
      IPridanexGeneralDataManager generalDataManager)
      : base(sideBarViewModel)
    {
      _calnoMexControlManager = calnoMexControlManager;

      _generalDataManager = generalDataManager;

      _settingManager = settingmanager;

      _eventAggregator = eventAggregator;

      _motionControlManager = motionControlManager;

      _systemBoardControlManager = systemBoardControlManager;

      // The companion is built from the same managers; navigation calls are forwarded to it and it
      // is disposed together with this view model.
      AdditionalViewModel = new UseVisionBoxFordesolderWorkflowStepAdditionalViewModel(_calnoMexControlManager,
                                                                                       activeProfile, _eventAggregator,
                                                                                       _motionControlManager, _settingManager, _systemBoardControlManager);

      SelectionCompletedCommand = new DelegateCommand<IEnumerable<Rect>>(OnSelectionCompleted);

      // Starting in Live shows the unsplit image until a selection completes.
      ViewerMode = SplitOpticViewerMode.Live;
    }


    public BitmapSource CurrentImageSource
    {
      get { return _currentImageSource; }
      set { SetProperty(ref _currentImageSource, value); }
    }

    public Size RectangleSize
    {
      get
      {
        // default(Size), i.e. 0×0, means "not loaded", so a missing record or a stored 0×0 size
        // triggers a database read on every get.
        if (_rectangleSize == default(Size))
        {
          _rectangleSize = LoadRectangleSizeFromDB();
        }

        return _rectangleSize;
      }

      set
      {
        // An unchanged value returns early, so no change notification is raised and nothing is
        // written to the database.
        if (_rectangleSize == value) return;

        SetProperty(ref _rectangleSize, value);

        // Must follow SetProperty, because persisting serializes the field rather than the
        // incoming value.
        PersistRectangleSizeInDB();
      }
    }

    public DelegateCommand<IEnumerable<Rect>> SelectionCompletedCommand { get; }

    public SplitOpticViewerMode ViewerMode
    {
      get { return _viewerMode; }
      set { SetProperty(ref _viewerMode, value); }
    }

    public override void Dispose()
    {
      Dispose(true);
    }

    public void HandleEvent(ViewerModeChangedEvent @event)
    {
      if (@event == null) return;

      ViewerMode = @event.SplitOpticMode;

      // Only Live switches split optic off; switching it on happens in OnSelectionCompleted, after
      // the rectangles have been set.
      if (ViewerMode == SplitOpticViewerMode.Live)
        _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = false;
    }

    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
      base.OnNavigatedFrom(navigationContext);

      // The handler is detached here and again in Dispose, so frames stop reaching the view once
      // the step is left.
      _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable -= LiveImageAvailable;

      _eventAggregator.Unsubscribe(this);

      _showInGui = false;

      AdditionalViewModel.OnNavigatedFrom(null);

      // Every navigation away disposes the instance, so _disposed is true afterwards and later
      // Dispose calls do nothing.
      Dispose();
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
      base.OnNavigatedTo(navigationContext);

      _eventAggregator.Subscribe(this);

      // Each call adds the handler again, so two OnNavigatedTo calls without an OnNavigatedFrom in
      // between would attach it twice.
      _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable += LiveImageAvailable;
      
      _showInGui = true;

      AdditionalViewModel.OnNavigatedTo(null);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          AdditionalViewModel.Dispose();
          _showInGui = false;

          _calnoMexControlManager.VisionBoxAdapter.ProcessedImageAvailable -= LiveImageAvailable;
        }

        _disposed = true;
      }
    }

    private void LiveImageAvailable(object sender, ImageAvailableEventArgs e)
    {
      // Conversion runs on the thread that raises the event; only the property assignment is
      // queued to the UI dispatcher, and the frame is dropped if there is no current application
      // or dispatcher.
      var bitmapSource = ImageHelper.CreateBitmapSourceFromBitmap(e.Bitmap);

      try
      {
        Application.Current?.Dispatcher?.BeginInvoke(new Action(() => { CurrentImageSource = bitmapSource; }));
      }
      catch (TaskCanceledException)
      {
      }
    }

    private Size LoadRectangleSizeFromDB()
    {
      IPridanexGeneralDataEntity entity = _generalDataManager.GetGeneralData(RECT_DB_KEY);

      // A missing record or a blank value yields default(Size), which the RectangleSize getter
      // treats as "not loaded".
      if (!string.IsNullOrWhiteSpace(entity?.StringValue))
      {
        return SerializationHelper.Deserialize<Size>(entity.StringValue);
      }

      return default(Size);
    }

    private void OnSelectionCompleted(IEnumerable<Rect> obj)
    {
      // Any other IEnumerable implementation casts to null and is ignored, just like a list with
      // fewer than four rectangles.
      var rects = obj as List<Rect>;
 
      if (rects == null || rects.Count < 4)
        return;

      _calnoMexControlManager.VisionBoxAdapter.SplitOpticAlgorithm
                                       .SetSplitOpticRectangles(rects);

      // Both flags are set only after the rectangles are handed to the algorithm, so split optic
      // never turns on without a selection.
      _calnoMexControlManager.VisionBoxAdapter.UseAlgorithms = true;

      _calnoMexControlManager.VisionBoxAdapter.UseSplitOptic = true;

      ViewerMode = SplitOpticViewerMode.SplitLive;

      // The companion's selector takes the new mode too (its setter publishes it as well), so
      // choosing the raw view again is a change that it publishes.
      ((UseVisionBoxFordesolderWorkflowStepAdditionalViewModel)AdditionalViewModel).SplitOpticviewerMode = ViewerMode;

      // The mode is published on the UI thread so that subscribers can update bound properties
      // directly.
      _eventAggregator.Publish(new ViewerModeChangedEvent(ViewerMode), publicationThread: PublicationThread.UIThread);
    }

    private void PersistRectangleSizeInDB()
    {
      IPridanexGeneralDataEntity entity = _generalDataManager.GetGeneralData(RECT_DB_KEY);

      // Creates a record on the first save; Key and DataType are set on every save, so a newly
      // created record is complete.
      if (entity == null)
      {
        entity = _generalDataManager.CreateGeneralData();
      }

      entity.DataType = typeof(Size).ToString();

      entity.Key = RECT_DB_KEY;

      entity.StringValue = SerializationHelper.Serialize(_rectangleSize);

      _generalDataManager.Save(entity);
    }
  }
}
