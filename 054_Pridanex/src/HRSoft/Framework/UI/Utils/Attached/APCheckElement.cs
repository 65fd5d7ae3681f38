using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    /// <summary>
    /// The class for element with Check mark attached Properties.
    /// </summary>
    public static class APCheckElement
    {
        /// <summary>
        /// A constant for PropertyCategory.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer CheckElement Properties";

        /// <summary>
        /// The DependencyProperty for CheckMarkBackground.
        /// </summary>
        public static readonly DependencyProperty CheckMarkBackgroundProperty =
            DependencyProperty.RegisterAttached(
                "CheckMarkBackground",
                typeof(Brush),
                typeof(APCheckElement),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets the CheckMarkBackground.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the CheckMarkBackground.")]
        public static Brush GetCheckMarkBackground(UIElement element)
        {
            // No default is given, so an unset property returns null, and the cast passes null
            // through.
            return (Brush)element.GetValue(CheckMarkBackgroundProperty);
        }

        /// <summary>
        /// Sets the CheckMarkBackground.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the CheckMarkBackground.")]
        public static void SetCheckMarkBackground(UIElement element, Brush value)
        {
            // Any UIElement accepts the value. There is no change callback, so setting it triggers
            // nothing in this class and the brush is only stored.
            element.SetValue(CheckMarkBackgroundProperty, value);
        }
    }
}
