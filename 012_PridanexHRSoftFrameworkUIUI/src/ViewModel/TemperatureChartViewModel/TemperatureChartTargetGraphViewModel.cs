/*
 * Target series for a temperature chart: colour, label, visibility and the target items. It
 * derives from Prism's BindableBase, whose SetProperty stores the value and raises PropertyChanged
 * only when the new value differs from the old one. There is no constructor, so Label and
 * TargetItems stay null and Show stays false until they are set.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;
using Microsoft.Practices.Prism.Mvvm;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel
{
    public class TemperatureChartTargetGraphViewModel : BindableBase, ITargetGraph
    {
        private Color _color;
        private string _label;
        private bool _show;
        private ObservableCollection<ITargetTemperatureChartItem> _targetItems;

        #region ITargetGraph

        public Color Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public bool Show
        {
            get => _show;
            set => SetProperty(ref _show, value);
        }

        /// <summary>
        /// Assigning a new collection raises PropertyChanged; changes to items inside the current
        /// collection come only from the collection's own notifications.
        /// </summary>
        public ObservableCollection<ITargetTemperatureChartItem> TargetItems
        {
            get => _targetItems;
            set => SetProperty(ref _targetItems, value);
        }

        #endregion ITargetGraph
    }
}
