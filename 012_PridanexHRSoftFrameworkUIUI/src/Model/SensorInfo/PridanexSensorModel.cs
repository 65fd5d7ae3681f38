/*
 * Holds the display settings of one sensor trace in a chart: its name, chart type, line thickness,
 * latest temperature text, visibility and a color-picker flyout. Each property setter raises
 * PropertyChanged on every assignment, even when the value is unchanged. Toggling Show or picking
 * a color in the flyout publishes a PridanexSensorInfoChangedEvent on the event aggregator, keyed
 * by the chart type's name and carrying this model, so listeners can redraw that trace.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.GraphColorPicker;
using EvdeNo.Common.Annotations;

namespace Pridanex.HRSoft.Framework.UI.UI.Model.SensorInfo
{
    public class PridanexSensorModel : INotifyPropertyChanged
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private PridanexChartType _chartType;
        private string _displayName;
        private IFlyoutColorPickerItem _flyoutColorPickerItem;
        private bool _show;
        private string _temperaturevalue;
        private double _thickness;

        #endregion

        #region Constructor

        public PridanexSensorModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            // Creates its own flyout with a fresh color picker and listens for its selection; the
            // cast holds because the content was just set to a FlyoutColorPickerViewModel.
            FlyoutColorPickerItem = new FlyoutColorPickerItem
            {
                FlyoutContent = new FlyoutColorPickerViewModel()
            };
            ((FlyoutColorPickerViewModel) FlyoutColorPickerItem.FlyoutContent).SelectedColorPickerElementChanged +=
                OnSelectedColorPickerElementChanged;
        }

        #endregion

        #region Properties

        public PridanexChartType ChartType
        {
            get { return _chartType; }
            set
            {
                _chartType = value;
                OnPropertyChanged();
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged();
            }
        }

        public double Thickness
        {
            get { return _thickness; }
            set
            {
                _thickness = value;
                OnPropertyChanged();
            }
        }

        public IFlyoutColorPickerItem FlyoutColorPickerItem
        {
            get { return _flyoutColorPickerItem; }
            set
            {
                _flyoutColorPickerItem = value;
                OnPropertyChanged();
            }
        }

        public bool Show
        {
            get { return _show; }
            set
            {
                _show = value;
                OnPropertyChanged();
                // Published after the notification, so listeners see the new Show value; a null
                // aggregator skips publishing.
                _eventAggregator?.Publish(new PridanexSensorInfoChangedEvent(ChartType.ToString(), this));
            }
        }

        public string Temperaturevalue
        {
            get { return _temperaturevalue; }
            set
            {
                _temperaturevalue = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Event-handler

        /// <summary>
        /// Fired by the flyout view model whenever its selection is set; the chosen element is not
        /// read here, since listeners get the whole model.
        /// </summary>
        private void OnSelectedColorPickerElementChanged(object source, ColorPickerElement colorPickerElement)
        {
            _eventAggregator?.Publish(new PridanexSensorInfoChangedEvent(ChartType.ToString(), this));
        }

        #endregion

        #region NotifyProperty handling

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
