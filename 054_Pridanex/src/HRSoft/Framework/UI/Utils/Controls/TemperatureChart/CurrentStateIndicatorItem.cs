namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.TemperatureChart
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The CurrentStateIndicatorItem marks the current temperature and time on the actual graphs
    /// canvas. Its DataContext is the chart's ICurrentStateIndicator; the style shows it.
    /// </summary>
    [Description("The CurrentStateIndicatorItem marks the current state on the temperature chart")]
    public class CurrentStateIndicatorItem : Control
    {
        static CurrentStateIndicatorItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CurrentStateIndicatorItem), new FrameworkPropertyMetadata(typeof(CurrentStateIndicatorItem)));
        }
    }
}
