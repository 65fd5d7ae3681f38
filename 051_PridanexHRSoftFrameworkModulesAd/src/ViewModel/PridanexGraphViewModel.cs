using System.Linq;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.GraphColorPicker;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel
{
    /// <summary>
    /// One chart entry of the option pages. A changed visibility, thickness or colour is written
    /// into the chart of the same type in the HRSoft2 setting, saved, and published with the chart
    /// type's name as key and the stored chart as value.
    /// </summary>
    public class PridanexGraphViewModel : BaseViewModel
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexSettingManager _settingManager;
        private PridanexChartType _chartType;
        private string _displayName;
        private IFlyoutColorPickerItem _flyoutColorPickerItem;
        private bool _show;
        private int _thickness;

        #endregion

        #region Constructors

        public PridanexGraphViewModel(IEventAggregator eventAggregator, IPridanexSettingManager settingManager)
        {
            _eventAggregator = eventAggregator;
            _settingManager = settingManager;

            FlyoutColorPickerItem = new FlyoutColorPickerItem
            {
                FlyoutContent = new FlyoutColorPickerViewModel()
            };
            ((FlyoutColorPickerViewModel)FlyoutColorPickerItem.FlyoutContent).SelectedColorPickerElementChanged +=
                (source, element) => SaveChanges();
        }

        #endregion

        #region Properties

        public PridanexChartType ChartType
        {
            get => _chartType;
            set => SetProperty(ref _chartType, value);
        }

        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        public IFlyoutColorPickerItem FlyoutColorPickerItem
        {
            get => _flyoutColorPickerItem;
            set => SetProperty(ref _flyoutColorPickerItem, value);
        }

        public bool Show
        {
            get => _show;
            set
            {
                if (SetProperty(ref _show, value))
                    SaveChanges();
            }
        }

        public int Thickness
        {
            get => _thickness;
            set
            {
                if (SetProperty(ref _thickness, value))
                    SaveChanges();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes nothing while the stored chart already holds these values (as when the entry is
        /// filled from the setting) or no chart of this type is stored. Without a selected colour
        /// the stored colour is kept.
        /// </summary>
        private void SaveChanges()
        {
            var hrSoft2Setting =
                _settingManager?.GetSetting(SettingsKeys.HrSoft2) as Common.Common.Others.Settings.HRSoft2.HRSoft2;
            var chart = hrSoft2Setting?.Common?.ChartList?.FirstOrDefault(c => c.ChartType == ChartType);
            if (chart == null)
                return;

            var selectedColor = (FlyoutColorPickerItem?.FlyoutContent as FlyoutColorPickerViewModel)?.SelectedColorPickerElement;
            var color = selectedColor?.BackgroundColor ?? chart.SelectedChartColor;
            if (chart.Show == Show && chart.Thickness == Thickness && chart.SelectedChartColor == color)
                return;

            chart.Show = Show;
            chart.Thickness = Thickness;
            chart.SelectedChartColor = color;
            _settingManager.SaveSetting(SettingsKeys.HrSoft2, hrSoft2Setting, true);
            _eventAggregator?.Publish(new PridanexSettingChangedEvent(ChartType.ToString(), chart));
        }

        #endregion
    }
}
