/*
 * Backs the pixel-shift "take images" step: it shows four still images and a live camera stream,
 * and offers a command that asks the workflow manager to take an image. The workflow manager's
 * ImageChangedEvent sorts each new image into one of four properties by image type. Processed
 * frames from the vision box adapter are converted and handed to LiveStreamCamera on the UI
 * dispatcher. A PixelShiftValuesChangedEvent from the event aggregator stores the four offsets and
 * disables the command. Navigating to the step clears that flag and subscribes to both sources,
 * and navigating away unsubscribes them.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.HR550.HRSoftControl.Manager;

using log4net;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift.PixelShiftStateViewModels.TakeImages
{
  public class TakeImages_PixelShiftViewModel : BaseWorkflowStepViewModel, IEventHandler<PixelShiftValuesChangedEvent>
  {
    #region Private

    private readonly IEventAggregator _eventAggregator;
    private readonly ICalnoMexControlManager _imageProcessingControlManager;
    private readonly PixelShiftWorkflowManagerHr550 _pixelShiftWorkflowManager;

    private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;

    private BitmapSource _greenTeleObjectiv;

    private BitmapSource _greenWideAngelObjectiv;

    private BitmapSource _liveStreamCamera;

    private bool _pixelShiftValuesCalculated;

    private BitmapSource _redTeleObjectiv;

    private BitmapSource _redWideAngleObjectiv;

    private ICommand _takeImageCommand;

    private int _teleX;

    private int _teleY;

    private int _wideX;

    private int _wideY;
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    /// <summary>
    ///   Creates a new instance of the <see cref="TakeImages_PixelShiftViewModel" /> class.
    /// </summary>
    /// <param name="systemBoardControlManager"></param>
    /// <param name="imageProcessingControlManager"></param>
    /// <param name="workflowManager"></param>
    /// <param name="eventAggregator"></param>
    public TakeImages_PixelShiftViewModel(IPridanexSystemBoardControlManager systemBoardControlManager, ICalnoMexControlManager imageProcessingControlManager,
                                          IWorkflowManager workflowManager, IEventAggregator eventAggregator)
    {
      _systemBoardControlManager   = systemBoardControlManager;
      _imageProcessingControlManager = imageProcessingControlManager;
      // The injected workflow manager must be a PixelShiftWorkflowManagerHr550; any other
      // implementation throws InvalidCastException here.
      _pixelShiftWorkflowManager   = (PixelShiftWorkflowManagerHr550) workflowManager;
      // This handler is attached once for the object's lifetime, unlike the aggregator and vision
      // box subscriptions, which follow navigation.
      _pixelShiftWorkflowManager.ImageChangedEvent += ImageChangedEvent;
      _eventAggregator             = eventAggregator;
    }

    #region Properties

    public BitmapSource GreenTeleObjectiv
    {
      get => _greenTeleObjectiv;
      set => SetProperty(ref _greenTeleObjectiv, value);
    }

    public BitmapSource GreenWideAngleObjectiv
    {
      get => _greenWideAngelObjectiv;
      set => SetProperty(ref _greenWideAngelObjectiv, value);
    }

    public BitmapSource LiveStreamCamera
    {
      get => _liveStreamCamera;
      set => SetProperty(ref _liveStreamCamera, value);
    }

    public bool PixelShiftValuesCalculated
    {
      get => _pixelShiftValuesCalculated;
      set
      {
        SetProperty(ref _pixelShiftValuesCalculated, value);
        (_takeImageCommand as DelegateCommand)?.RaiseCanExecuteChanged();
      }
    }

    public BitmapSource RedTeleObjectiv
    {
      get => _redTeleObjectiv;
      set => SetProperty(ref _redTeleObjectiv, value);
    }

    public BitmapSource RedWideAngleObjectiv
    {
      get => _redWideAngleObjectiv;
      set => SetProperty(ref _redWideAngleObjectiv, value);
    }

    public ICommand TakeImageCommand
    {
      get
      {
        // Created lazily on first read, so later reads return the same instance that the
        // PixelShiftValuesCalculated setter refreshes.
        if (_takeImageCommand == null)
        {
          _takeImageCommand = new DelegateCommand(TakeImage, CanTakeImage);
        }

        return _takeImageCommand;
      }
    }

    public int TeleX
    {
      get => _teleX;
      set => SetProperty(ref _teleX, value);
    }

    public int TeleY
    {
      get => _teleY;
      set => SetProperty(ref _teleY, value);
    }

    public int WideX
    {
      get => _wideX;
      set => SetProperty(ref _wideX, value);
    }

    public int WideY
    {
      get => _wideY;
      set => SetProperty(ref _wideY, value);
    }

    public void HandleEvent(PixelShiftValuesChangedEvent @event)
    {
      // If the event carries floating-point values, Convert.ToInt32 rounds to the nearest integer
      // with ties to even, for example 2.5 gives 2 and 3.5 gives 4.
      TeleX = Convert.ToInt32(@event.TeleX);
      TeleY = Convert.ToInt32(@event.TeleY);
      WideX = Convert.ToInt32(@event.WideX);
      WideY = Convert.ToInt32(@event.WideY);
      // Set after the offsets so the take-image command is disabled only once all four values are
      // shown.
      PixelShiftValuesCalculated = true;
    }

    #endregion

    #region Methods

    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
      // Reverses both subscriptions from OnNavigatedTo so this step stops receiving offsets and
      // live frames while inactive.
      _eventAggregator.Unsubscribe(this);
      _imageProcessingControlManager.VisionBoxAdapter.ProcessedImageAvailable -= VisionBoxAdapterOnProcessedImageAvailable;
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
      // Cleared on every entry so the take-image command is enabled again each time the step is
      // shown.
      PixelShiftValuesCalculated = false;
      _eventAggregator.Subscribe(this);
      _imageProcessingControlManager.VisionBoxAdapter.ProcessedImageAvailable += VisionBoxAdapterOnProcessedImageAvailable;
    }

    private bool CanTakeImage()
    {
      // Images can be taken only until pixel-shift values have arrived for this visit to the step.
      return (!PixelShiftValuesCalculated);
    }

    private void ImageChangedEvent(object sender, PixelShiftImageChangedEventArgs pixelShiftImageChangedEventArgs)
    {
      if (Logger.IsDebugEnabled)
      {
        Logger.Debug($"Image changed event handler: image type is changed to '{pixelShiftImageChangedEventArgs.ImageType}'");
      }

      // Image types other than these four fall through the switch and leave every property
      // unchanged.
      switch (pixelShiftImageChangedEventArgs.ImageType)
      {
        case PixelShiftImageType.GreenTele:
        {
          GreenTeleObjectiv = pixelShiftImageChangedEventArgs.Image;
          break;
        }

        case PixelShiftImageType.GreenWideAngle:
        {
          GreenWideAngleObjectiv = pixelShiftImageChangedEventArgs.Image;
          break;
        }

        case PixelShiftImageType.RedTele:
        {
          RedTeleObjectiv = pixelShiftImageChangedEventArgs.Image;
          break;
        }

        case PixelShiftImageType.RedWideAngle:
        {
          RedWideAngleObjectiv = pixelShiftImageChangedEventArgs.Image;
          break;
        }
      }
    }

    private void TakeImage()
    {
      try
      {
        // Only ArgumentNullException is caught and logged below; any other exception from the
        // workflow manager propagates to the command's caller.
        _pixelShiftWorkflowManager.TakeImage();
      }
      catch (ArgumentNullException ex)
      {
        if (Logger.IsWarnEnabled)
        {
          Logger.Warn("Exception occurs in TakeImage method of pixel shift work flow process.", ex);
        }
      }
    }

    private void VisionBoxAdapterOnProcessedImageAvailable(object source, ImageAvailableEventArgs imageAvailableEventArgs)
    {
      // The conversion runs on the thread that raised the event, before dispatching; the resulting
      // object is captured by the lambda below.
      BitmapSource bitmapSource = ImageHelper.CreateBitmapSourceFromBitmap(imageAvailableEventArgs.Bitmap);

      try
      {
        // BeginInvoke queues the assignment on the UI thread without waiting for it. If there is
        // no current Application or dispatcher, the frame is dropped. A TaskCanceledException is
        // swallowed, so a canceled update also loses only that frame.
        Application.Current?.Dispatcher?.BeginInvoke(new Action(() => { LiveStreamCamera = bitmapSource; }));
      }
      catch (TaskCanceledException)
      {
      }
    }
    #endregion
  }
}
