using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    /// <summary>
    /// The class for Expander with Expand mark attached Properties.
    /// </summary>
    public static class APExpandElement
    {
        /// <summary>
        /// A constant for PropertyCategory.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer APExpandElement Properties";

        /// <summary>
        /// The DependencyProperty for ExpandMarkBackground.
        /// </summary>
        public static readonly DependencyProperty ExpandMarkBackgroundProperty =
            DependencyProperty.RegisterAttached(
                "ExpandMarkBackground",
                typeof(Brush),
                typeof(APExpandElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for ToggleButtonContentTemplate.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonContentTemplateProperty =
            DependencyProperty.RegisterAttached(
                "ToggleButtonContentTemplate",
                typeof(DataTemplate),
                typeof(APExpandElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for ToggleButtonStyle.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonStyleProperty =
            DependencyProperty.RegisterAttached(
                "ToggleButtonStyle",
                typeof(Style),
                typeof(APExpandElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets the ExpandMarkBackground.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the ExpandMarkBackground.")]
        public static Brush GetExpandMarkBackground(UIElement element)
        {
            // Null until set. There is no change callback, so the brush is only stored.
            return (Brush)element.GetValue(ExpandMarkBackgroundProperty);
        }

        /// <summary>
        /// Gets the ToggleButtonContentTemplate.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the ToggleButtonContentTemplate.")]
        public static DataTemplate GetToggleButtonContentTemplate(UIElement element)
        {
            // Null until set and only stored. This class applies no template.
            return (DataTemplate)element.GetValue(ToggleButtonContentTemplateProperty);
        }

        /// <summary>
        /// Gets the ToggleButtonStyle.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the ToggleButtonStyle.")]
        public static Style GetToggleButtonStyle(UIElement element)
        {
            // Null until set. The style is stored but never applied here.
            return (Style)element.GetValue(ToggleButtonStyleProperty);
        }

        /// <summary>
        /// Sets the ExpandMarkBackground.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the ExpandMarkBackground.")]
        public static void SetExpandMarkBackground(UIElement element, Brush value)
        {
            // Despite the class name, any UIElement accepts these values, not just an Expander.
            element.SetValue(ExpandMarkBackgroundProperty, value);
        }

        /// <summary>
        /// Sets the ToggleButtonContentTemplate.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the ToggleButtonContentTemplate.")]
        public static void SetToggleButtonContentTemplate(UIElement element, DataTemplate value)
        {
            element.SetValue(ToggleButtonContentTemplateProperty, value);
        }

        /// <summary>
        /// Sets the ToggleButtonStyle.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the ToggleButtonStyle.")]
        public static void SetToggleButtonStyle(UIElement element, Style value)
        {
            // Setting null stores a local null, which reads the same as leaving the property
            // unset.
            element.SetValue(ToggleButtonStyleProperty, value);
        }
    }
}
