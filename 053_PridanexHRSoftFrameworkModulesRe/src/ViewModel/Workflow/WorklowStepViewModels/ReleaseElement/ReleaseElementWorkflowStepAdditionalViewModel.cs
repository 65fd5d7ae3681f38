/*
 * Gives a release element step localized names for the active profile's adapter, sensor, pipette,
 * lens, heater head and heater head position, and a command that magnifies the camera image in a
 * separate topmost window. MagnifyImageCommand puts the current image into a new SplitOpticViewer,
 * places the window from the HrSoft2 settings or fixed defaults, shows it and sets
 * ControlVisibility to false. When the user closes the window, its bounds go back to the settings
 * where a position entry exists, the close is cancelled, the window is hidden and
 * ControlVisibility turns true. Dispose sets _disposed before closing, so only that close really
 * goes through.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.Utils.Controls.SplitOpticViewer;
using Pridanex.HRSoft.Framework.UI.Utils.Helpers;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.ReleaseElement
{
    public class ReleaseElementWorkflowStepAdditionalViewModel : BindableBase, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One window per view model, reused for every magnify. A WPF window cannot be shown again
        /// once it has closed, so WindowOnClosing hides it instead, until Dispose really closes it.
        /// </summary>
        private readonly System.Windows.Window _window = new System.Windows.Window();
        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSettingManager _settingManager;
        private bool _controlVisibility;
        private bool _disposed;
        /// <summary>
        /// Read only when the magnify command runs; the viewer gets the image current at that
        /// moment, and this class passes no later change to an open window.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource _rpcCameraImageSource;
        /// <summary>
        /// Settings object from the last GetWindowSizes read; SaveWindowSizes writes the window
        /// bounds into this same object.
        /// </summary>
        private HRSoft2 rpcwindowSizeSetting;

        public ReleaseElementWorkflowStepAdditionalViewModel(IPridanexProfileEntity activeProfile, ICalnoMexControlManager calnoMexControlManager,
            IPridanexSettingManager settingManager, ILocalizationService localizationService)
        {
            ActiveProfile = activeProfile;
            _calnoMexControlManager = calnoMexControlManager;
            _settingManager = settingManager;
            _localizationService = localizationService;

            // The bound visibility flag starts true and is false only while the magnify window is
            // shown.
            ControlVisibility = true;

            this.MagnifyImageCommand = new DelegateCommand(this.MagnifyImageExecute);
            // Hooked before the window can ever be shown, so every close goes through
            // WindowOnClosing.
            _window.Closing += WindowOnClosing;
        }

        /// <summary>
        /// Plain auto-property: replacing the profile raises no change notification, so the
        /// localized name properties below are not re-read by bindings on their own.
        /// </summary>
        public IPridanexProfileEntity ActiveProfile { get; set; }

        public string AdapterType
        {
            // Enum.GetName turns the profile's value into its member name, which serves as the
            // localization key; the text is looked up on every read, and a null ActiveProfile
            // throws.
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexAdapterType), ActiveProfile.Adapter)); }
        }

        public bool ControlVisibility
        {
            get { return _controlVisibility; }
            set { this.SetProperty(ref _controlVisibility, value); }
        }

        public string HeaterheadposType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexHeaterHeadPositionType), ActiveProfile.HeaterHeadPosition)); }
        }

        public string HeaterheadType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(HeaterHeadType), ActiveProfile.HeaterHead)); }
        }

        public string LensType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(ObjectLensType), ActiveProfile.ObjectLens)); }
        }

        public DelegateCommand MagnifyImageCommand { get; }

        public string PipetteType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PipetteType), ActiveProfile.Pipette)); }
        }

        public System.Windows.Media.Imaging.BitmapSource RPCCameraImageSource
        {
            get { return _rpcCameraImageSource; }
            set { this.SetProperty(ref _rpcCameraImageSource, value); }
        }

        public string SensorType
        {
            get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexSensorType), ActiveProfile.Sensor)); }
        }

        /// <summary>
        /// Closes the window for good (WindowOnClosing lets this close through), so an open window
        /// does not outlive its step and no hidden window is left behind.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // The window belongs to the thread that created this view model, so the close runs
            // through its dispatcher; because _disposed is already true, WindowOnClosing does not
            // cancel it.
            _window.Dispatcher.Invoke(() => _window.Close());
        }

        private Tuple<double, double, double, double> GetWindowSizes()
        {
            // Read fresh each time the window opens; a null manager or a setting of another type
            // yields null and the defaults below.
            rpcwindowSizeSetting = _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            double left = 0;
            double top = 0;
            double height = 0;
            double width = 0;
            if (rpcwindowSizeSetting?.Common?.RPCWindowPosition == null)
            {
                // Defaults when no stored position exists: left 200, top 200, 600 high and 920
                // wide.
                left = 200;
                top = 200;
                height = 600;
                width = 920;
            }
            else
            {
                left = rpcwindowSizeSetting.Common.RPCWindowPosition.Left;
                top = rpcwindowSizeSetting.Common.RPCWindowPosition.Top;
                height = rpcwindowSizeSetting.Common.RPCWindowPosition.Height;
                width = rpcwindowSizeSetting.Common.RPCWindowPosition.Width;
            }

            // Order is left, top, height, width; MagnifyImageExecute reads Item3 as height and
            // Item4 as width.
            return Tuple.Create(left, top, height, width);
        }

        private void MagnifyImageExecute()
        {
            // A new viewer wraps the current image each time, replacing the previous content of
            // the reused window.
            _window.Content = new SplitOpticViewer
            {
                Image = RPCCameraImageSource
            };
            _window.Topmost = true;
            // Stored or default bounds pass through WindowHelper.FitSizes, whose result is read in
            // the same left, top, height, width order.
            Tuple<double, double, double, double> sizes = WindowHelper.FitSizes(GetWindowSizes());
            _window.Left = sizes.Item1;
            _window.Top = sizes.Item2;
            _window.Height = sizes.Item3;
            _window.Width = sizes.Item4;
            _window.Show();
            // Hides the in-step control while the window is up; WindowOnClosing sets it back.
            ControlVisibility = false;
        }

        private void SaveWindowSizes()
        {
            // Fetched again only if the read in GetWindowSizes produced nothing.
            if (rpcwindowSizeSetting == null)
            {
                rpcwindowSizeSetting = _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            }
            // Without a stored position entry nothing is saved, so the defaults are never written
            // back; the debug line below logs either way.
            if (rpcwindowSizeSetting?.Common?.RPCWindowPosition != null)
            {
                rpcwindowSizeSetting.Common.RPCWindowPosition.Left = _window.Left;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Top = _window.Top;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Height = _window.Height;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Width = _window.Width;
                _settingManager?.SaveSetting(SettingsKeys.HrSoft2, rpcwindowSizeSetting, true);
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("RPC camera window position and size information is saved into setting file before it is closed.");
            }
        }

        private void WindowOnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            // Only a shown window has bounds to save; a never shown one still has NaN position.
            if (_window.IsVisible) SaveWindowSizes();
            if (_disposed) return;
            // Cancelling the close keeps the window instance usable, so the next magnify shows the
            // same one.
            cancelEventArgs.Cancel = true;
            _window.Visibility = Visibility.Hidden;
            ControlVisibility = true;
        }
    }
}
