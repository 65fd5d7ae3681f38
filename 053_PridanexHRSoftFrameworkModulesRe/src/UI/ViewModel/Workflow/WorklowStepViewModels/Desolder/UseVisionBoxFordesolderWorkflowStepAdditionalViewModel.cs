/*
 * Keeps the green and red light intensities and the split-optic viewer mode shown beside the
 * desolder vision-box step, and uses them to drive the vision-box LEDs. The starting intensities
 * come from the VisionBox setting, which is clamped to 0..100 and divided by ten. Any later change
 * made while the vision box is active is sent to the system board multiplied by ten.
 * Image-acquisition events turn the LEDs on with the current intensities or off with zero. Events
 * are received only between OnNavigatedTo and OnNavigatedFrom. OnNavigatedTo also marks the box
 * active and switches it to live mode.
 */
using System;
using System.Windows;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.Desolder
{
  public class UseVisionBoxFordesolderWorkflowStepAdditionalViewModel : BaseWorkflowStepAdditionalViewModel,
                                                                        IEventHandler<PridanexVisionBoxImageAquisitionChangedEvent>
  {
    private readonly ICalnoMexControlManager _calnoMexControlManager;
    private readonly IPridanexMotionControlManager _pridanexMotionControlManager;
    private readonly IEventAggregator _eventAggregator;
    private readonly IPridanexSettingManager _settingManager;
    private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;

    private IPridanexProfileEntity _activeProfile;

    private bool _disposed;

    /// <summary>
    /// Used when the VisionBox setting has no light intensity, so the board would get 90.
    /// </summary>
    private int _greenLightIntensity = 9;

    private int _redLightIntensity = 9;

    private SplitOpticViewerMode _splitOpticViewerMode;

    /// <summary>
    /// Gates the intensity setters. It is reset to true on every OnNavigatedTo and follows the
    /// Active flag of each acquisition event.
    /// </summary>
    private bool _visionBoxActive = true;

    public UseVisionBoxFordesolderWorkflowStepAdditionalViewModel(ICalnoMexControlManager calnoMexControlManager, IPridanexProfileEntity activeProfile, IEventAggregator eventAggregator, IPridanexMotionControlManager pridanexMotionControlManager, IPridanexSettingManager settingManager, IPridanexSystemBoardControlManager systemBoardControlManager)
    {
      _calnoMexControlManager = calnoMexControlManager;
      ActiveProfile = activeProfile;
      _eventAggregator = eventAggregator;
      _pridanexMotionControlManager = pridanexMotionControlManager;
      _settingManager = settingManager;
      _systemBoardControlManager = systemBoardControlManager;
      InitSettingValues();

    }

    public IPridanexProfileEntity ActiveProfile
    {
      get { return _activeProfile; }

      set { SetProperty(ref _activeProfile, value); }
    }

    public int GreenLightIntensity
    {
      get { return _greenLightIntensity; }

      set
      {
        // Leaving early on an equal value keeps the same LED command from being sent to the board
        // again.
        if (_greenLightIntensity == value) return;

        SetProperty(ref _greenLightIntensity, value);

        // Both colours go out together, each scaled by ten. For example, green 5 and red 9 send 50
        // and 90. Wait blocks the caller until the board call finishes, and a null manager skips
        // the call.
        if (_visionBoxActive)
          _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity * 10, RedLightIntensity * 10).Wait();
      }
    }

    public int RedLightIntensity
    {
      get { return _redLightIntensity; }

      set
      {
        if (_redLightIntensity == value) return;

        SetProperty(ref _redLightIntensity, value);

        if (_visionBoxActive)
          _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity * 10, RedLightIntensity * 10).Wait();
      }
    }

    public SplitOpticViewerMode SplitOpticviewerMode
    {
      get { return _splitOpticViewerMode; }
      set
      {
        if (_splitOpticViewerMode == value) return;

        SetProperty(ref _splitOpticViewerMode, value);

        // Published on the UI thread as a ViewerModeChangedEvent, the same event type the step
        // view model handles.
        _eventAggregator.Publish(new ViewerModeChangedEvent(_splitOpticViewerMode), publicationThread: PublicationThread.UIThread);
      }
    }

    public override void Dispose()
    {
      Dispose(true);
    }


    /// <summary>
    /// Only sets the flag; nothing is released here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        _disposed = true;
      }
    }

    public void HandleEvent(PridanexVisionBoxImageAquisitionChangedEvent @event)
    {
      // The flag is stored first so that intensity changes made later honour the new state.
      _visionBoxActive = @event.Active;

      if (@event.Active)
        _systemBoardControlManager?.SetVisionBoxLedAsync(true, true, GreenLightIntensity * 10, RedLightIntensity * 10).Wait();
      else
        _systemBoardControlManager?.SetVisionBoxLedAsync(false, false, 0, 0).Wait();
    }

    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
      // After this no more acquisition events reach HandleEvent, so the LEDs stay as last set.
      _eventAggregator.Unsubscribe(this);
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
      _visionBoxActive = true;
      // Subscribing happens only after _visionBoxActive is true, so an event that arrives in
      // between still wins.
      _eventAggregator.Subscribe(this);
      SetVisionBoxLiveParameters();
    }

    private void SetVisionBoxLiveParameters()
    {
      _calnoMexControlManager.SetVbSettingForLiveMode();
    }

    private void InitSettingValues()
    {
      // The result is null when the manager is missing or the setting is not a VisionBox, and then
      // the defaults of 9 stay.
      var visionBox = _settingManager?.GetSetting(SettingsKeys.VisionBox) as VisionBox;

      if (visionBox?.Common?.LightIntensity == null)
        return;

      var greenIntensity = visionBox.Common.LightIntensity.Green;

      var readIntensity = visionBox.Common.LightIntensity.Red;

      // Both raw values are clamped to 0..100 before scaling.
      if (greenIntensity > 100)
        greenIntensity = 100;

      if (greenIntensity < 0)
        greenIntensity = 0;

      if (readIntensity > 100)
        readIntensity = 100;

      if (readIntensity < 0)
        readIntensity = 0;

      // Integer division truncates, so 95 gives 9, 100 gives 10 and 7 gives 0. The fields are
      // written directly rather than through the setters, so no LED command or change notification
      // happens during construction.
      if (_greenLightIntensity != greenIntensity / 10)
        _greenLightIntensity = greenIntensity / 10;

      if (_redLightIntensity != readIntensity / 10)
        _redLightIntensity = readIntensity / 10;
    }
  }
}
