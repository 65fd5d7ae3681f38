namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Media;
    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    /// APProgressBar Attached Properties.
    /// </summary>
    public static class APProgressBar
    {
        /// <summary>
        /// The Property Category.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PROPERTY_CATEGORY = "Customer APProgressBar Properties";

        /// <summary>
        /// The IndeterminateBrush Property.
        /// </summary>
        public static readonly DependencyProperty IndeterminateBrushProperty =
            DependencyProperty.RegisterAttached("IndeterminateBrush", typeof(Brush), typeof(APProgressBar), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets the IndeterminateBrush.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <returns>The IndeterminateBrush.</returns>
        [Description("Gets the IndeterminateBrush."), Category(PROPERTY_CATEGORY)]
        public static Brush GetIndeterminateBrush(UIElement element) => (Brush)element.GetValue(IndeterminateBrushProperty);

        /// <summary>
        /// Sets the IndeterminateBrush.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <param name="value">The Value.</param>
        [Description("Sets the IndeterminateBrush."), Category(PROPERTY_CATEGORY)]
        public static void SetIndeterminateBrush(UIElement element, Brush value) => element.SetValue(IndeterminateBrushProperty, value);
    }
}
