/*
 * View-model data for one drawn series of a temperature chart: its points, chart type, colour,
 * label, visibility and line thickness. Each property other than ActualPoints stores its value in
 * a backing field and sets it through the base class's SetProperty. All six properties are marked
 * as DataMember, so they are the ones included when the type is serialized as a data contract.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel
{
    [DataContract]
    public class TemperatureChartActualGraphViewModel : BaseViewModel, IActualGraph
    {
        private PridanexChartType _chartType;

        private Color _color;

        private string _label;

        private bool _show;

        private double _thickness;

        public TemperatureChartActualGraphViewModel()
        {
            _label = string.Empty;
            _color = Colors.Black;
            _show = false;
            // Thickness reads _thickness, which is still 0 at this point, so the thickness starts
            // at 0.
            _thickness = Thickness;

            // ActualPoints has a plain auto-setter, so replacing the whole collection sends no
            // change notice; adding or removing points notifies through the ObservableCollection
            // itself.
            ActualPoints = new ObservableCollection<Point>();
        }

        [DataMember]
        public ObservableCollection<Point> ActualPoints { get; set; }

        [DataMember]
        public PridanexChartType ChartType
        {
            get => _chartType;
            set => SetProperty(ref _chartType, value, () => ChartType);
        }

        [DataMember]
        public Color Color
        {
            get => _color;
            set => SetProperty(ref _color, value, () => Color);
        }

        [DataMember]
        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value, () => Label);
        }

        [DataMember]
        public bool Show
        {
            get => _show;
            set => SetProperty(ref _show, value, () => Show);
        }

        [DataMember]
        public double Thickness
        {
            get => _thickness;
            set => SetProperty(ref _thickness, value, () => Thickness);
        }
    }
}
