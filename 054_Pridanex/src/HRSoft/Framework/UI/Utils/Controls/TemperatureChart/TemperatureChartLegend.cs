/*
 * Defines a legend control for the temperature chart that holds two enumerable dependency
 * properties, ItemsSource and AdditinalItems, and has no logic of its own. How the items are shown
 * is left to the control template, which WPF finds through the default style key set in the static
 * constructor.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.TemperatureChart
{
    using System.Collections;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The TemperatureChartLegend
    /// </summary>   
    public class TemperatureChartLegend : Control
    {
        #region Fields

        /// <summary>
        /// Used by the Category attributes below, so both properties appear together in a
        /// designer's property grid.
        /// </summary>
        private const string PropertyCategory = "Customer TemperatureChartLegend Properties";

        /// <summary>
        /// The ChartLegend AdditinalItems property.
        /// </summary>
        public static readonly DependencyProperty AdditinalItemsProperty = DependencyProperty.Register(
            nameof(TemperatureChartLegend.AdditinalItems),
            typeof(IEnumerable),
            typeof(TemperatureChartLegend),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// The ChartLegend ItemsSource property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(TemperatureChartLegend.ItemsSource),
            typeof(IEnumerable),
            typeof(TemperatureChartLegend),
            new FrameworkPropertyMetadata());

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="TemperatureChartLegend"/> class.
        /// </summary>
        static TemperatureChartLegend()
        {
            // Overriding the default style key makes WPF look up the style keyed by this type, not
            // the one for Control, so the theme resources supply this control's template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (TemperatureChartLegend), new FrameworkPropertyMetadata(typeof (TemperatureChartLegend)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the additinal items.
        /// </summary>
        [Description("Gets or sets the additinal items.")]
        [Category(PropertyCategory)]
        public IEnumerable AdditinalItems
        {
            get
            {
                // Neither property registers a default value in its metadata, so both return null
                // until a value or binding is set.
                return (IEnumerable)GetValue(AdditinalItemsProperty);
            }

            set
            {
                SetValue(AdditinalItemsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the items source.
        /// </summary>
        [Description("Gets or sets the items source.")]
        [Category(PropertyCategory)]
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }

            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        #endregion
    }
}
