using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    /// <summary>
    /// The class for element with header attached Properties.
    /// </summary>
    public static class APHeaderedElement
    {
        /// <summary>
        /// A constant for PropertyCategory.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer APHeaderElement Properties";

        /// <summary>
        /// The DependencyProperty for DefaultHeaderTemplate.
        /// </summary>
        public static readonly DependencyProperty DefaultHeaderTemplateProperty =
            DependencyProperty.RegisterAttached(
                "DefaultHeaderTemplate",
                typeof(DataTemplate),
                typeof(APHeaderedElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for HeaderBackground.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.RegisterAttached(
                "HeaderBackground",
                typeof(Brush),
                typeof(APHeaderedElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for HeaderBorderBrush.
        /// </summary>
        public static readonly DependencyProperty HeaderBorderBrushProperty =
            DependencyProperty.RegisterAttached(
                "HeaderBorderBrush",
                typeof(Brush),
                typeof(APHeaderedElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for HeaderBorderThickness.
        /// </summary>
        public static readonly DependencyProperty HeaderBorderThicknessProperty =
            DependencyProperty.RegisterAttached(
                "HeaderBorderThickness",
                typeof(Thickness),
                typeof(APHeaderedElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for HeaderCornerRadius.
        /// </summary>
        public static readonly DependencyProperty HeaderCornerRadiusProperty =
            DependencyProperty.RegisterAttached(
                "HeaderCornerRadius",
                typeof(CornerRadius),
                typeof(APHeaderedElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for HeaderMargin.
        /// </summary>
        public static readonly DependencyProperty HeaderMarginProperty =
            DependencyProperty.RegisterAttached(
                "HeaderMargin",
                typeof(Thickness),
                typeof(APHeaderedElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for HorizontalHeaderAlignment.
        /// </summary>
        public static readonly DependencyProperty HorizontalHeaderAlignmentProperty =
            DependencyProperty.RegisterAttached(
                "HorizontalHeaderAlignment",
                typeof(HorizontalAlignment),
                typeof(APHeaderedElement),
                new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));

        /// <summary>
        /// The DependencyProperty for VerticalHeaderAlignment.
        /// </summary>
        public static readonly DependencyProperty VerticalHeaderAlignmentProperty =
            DependencyProperty.RegisterAttached(
                "VerticalHeaderAlignment",
                typeof(VerticalAlignment),
                typeof(APHeaderedElement),
                new FrameworkPropertyMetadata(VerticalAlignment.Stretch));

        /// <summary>
        /// Gets the DefaultHeaderTemplate.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the DefaultHeaderTemplate.")]
        public static DataTemplate GetDefaultHeaderTemplate(UIElement element)
        {
            // Null until set. Like every property in this class, it has no change callback and is
            // only stored.
            return (DataTemplate)element.GetValue(DefaultHeaderTemplateProperty);
        }

        /// <summary>
        /// Gets the HeaderBackground.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the HeaderBackground.")]
        public static Brush GetHeaderBackground(UIElement element)
        {
            // Null until set, so an unset header background reads as no brush.
            return (Brush)element.GetValue(HeaderBackgroundProperty);
        }

        /// <summary>
        /// Gets the HeaderBorderBrush.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the HeaderBorderBrush.")]
        public static Brush GetHeaderBorderBrush(UIElement element)
        {
            // Null until set, like HeaderBackground.
            return (Brush)element.GetValue(HeaderBorderBrushProperty);
        }

        /// <summary>
        /// Gets the HeaderBorderThickness.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the HeaderBorderThickness.")]
        public static Thickness GetHeaderBorderThickness(UIElement element)
        {
            // No default is given, so WPF uses default(Thickness). An unset value is therefore 0
            // on all four sides, and the unboxing cast never sees null.
            return (Thickness)element.GetValue(HeaderBorderThicknessProperty);
        }

        /// <summary>
        /// Gets the HeaderCornerRadius.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the HeaderCornerRadius.")]
        public static CornerRadius GetHeaderCornerRadius(UIElement element)
        {
            // When unset this is default(CornerRadius), which is 0 on all four corners, giving
            // square corners. CornerRadius(4) rounds every corner with radius 4.
            return (CornerRadius)element.GetValue(HeaderCornerRadiusProperty);
        }

        /// <summary>
        /// Gets the HeaderMargin.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the HeaderMargin.")]
        public static Thickness GetHeaderMargin(UIElement element)
        {
            // This also defaults to 0 on each side. Thickness(4, 2, 4, 2) means left 4, top 2,
            // right 4, bottom 2, in device-independent units of 1/96 inch.
            return (Thickness)element.GetValue(HeaderMarginProperty);
        }

        /// <summary>
        /// Gets the HorizontalHeaderAlignment.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the HorizontalHeaderAlignment.")]
        public static HorizontalAlignment GetHorizontalHeaderAlignment(UIElement element)
        {
            // Defaults to Stretch, the same default FrameworkElement uses for its own
            // HorizontalAlignment.
            return (HorizontalAlignment)element.GetValue(HorizontalHeaderAlignmentProperty);
        }

        /// <summary>
        /// Gets the VerticalHeaderAlignment.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the VerticalHeaderAlignment.")]
        public static VerticalAlignment GetVerticalHeaderAlignment(UIElement element)
        {
            // Also defaults to Stretch, matching FrameworkElement.VerticalAlignment.
            return (VerticalAlignment)element.GetValue(VerticalHeaderAlignmentProperty);
        }

        /// <summary>
        /// Sets the DefaultHeaderTemplate.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the DefaultHeaderTemplate.")]
        public static void SetDefaultHeaderTemplate(UIElement element, DataTemplate value)
        {
            // Any UIElement accepts these values. The element type is never checked.
            element.SetValue(DefaultHeaderTemplateProperty, value);
        }

        /// <summary>
        /// Sets the HeaderBackground.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the HeaderBackground.")]
        public static void SetHeaderBackground(UIElement element, Brush value)
        {
            element.SetValue(HeaderBackgroundProperty, value);
        }

        /// <summary>
        /// Sets the HeaderBorderBrush.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the HeaderBorderBrush.")]
        public static void SetHeaderBorderBrush(UIElement element, Brush value)
        {
            // Setting null stores a local null, which reads the same as leaving the property
            // unset.
            element.SetValue(HeaderBorderBrushProperty, value);
        }

        /// <summary>
        /// Sets the HeaderBorderThickness.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the HeaderBorderThickness.")]
        public static void SetHeaderBorderThickness(UIElement element, Thickness value)
        {
            // Thickness is a struct, so the stored value is a boxed copy. Changing the caller's
            // variable afterwards does not alter it.
            element.SetValue(HeaderBorderThicknessProperty, value);
        }

        /// <summary>
        /// Sets the HeaderCornerRadius.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the HeaderCornerRadius.")]
        public static void SetHeaderCornerRadius(UIElement element, CornerRadius value)
        {
            // Each corner is set independently. CornerRadius(4, 4, 0, 0) rounds only the top-left
            // and top-right corners.
            element.SetValue(HeaderCornerRadiusProperty, value);
        }

        /// <summary>
        /// Sets the HeaderMargin.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the HeaderMargin.")]
        public static void SetHeaderMargin(UIElement element, Thickness value)
        {
            element.SetValue(HeaderMarginProperty, value);
        }

        /// <summary>
        /// Sets the HorizontalHeaderAlignment.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the HorizontalHeaderAlignment.")]
        public static void SetHorizontalHeaderAlignment(UIElement element, HorizontalAlignment value)
        {
            element.SetValue(HorizontalHeaderAlignmentProperty, value);
        }

        /// <summary>
        /// Sets the VerticalHeaderAlignment.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the VerticalHeaderAlignment.")]
        public static void SetVerticalHeaderAlignment(UIElement element, VerticalAlignment value)
        {
            element.SetValue(VerticalHeaderAlignmentProperty, value);
        }
    }
}
