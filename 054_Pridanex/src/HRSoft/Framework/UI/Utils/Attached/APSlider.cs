namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    /// APSlider Features.
    /// </summary>
    public static class APSlider
    {
        /// <summary>
        /// The Property Category.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer APSlider Properties";

        /// <summary>
        /// The ShowTextValueProperty.
        /// </summary>
        public static readonly DependencyProperty ShowTextValueProperty =
            DependencyProperty.RegisterAttached("ShowTextValue", typeof(bool), typeof(APSlider), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The StringFormatProperty.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.RegisterAttached("StringFormat", typeof(string), typeof(APSlider), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Gets the ShowTextValue.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <returns>The ShowTextValue.</returns>
        [Description("Gets the ShowTextValue."), Category(PropertyCategory)]
        public static bool GetShowTextValue(UIElement element) => (bool)element.GetValue(ShowTextValueProperty);

        /// <summary>
        /// Gets the StringFormat.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <returns>The StringFormat.</returns>
        [Description("Gets the StringFormat."), Category(PropertyCategory)]
        public static string GetStringFormat(UIElement element) => (string)element.GetValue(StringFormatProperty);

        /// <summary>
        /// Sets the ShowTextValue.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <param name="value">The Value.</param>
        [Description("Sets the ShowTextValue."), Category(PropertyCategory)]
        public static void SetShowTextValue(UIElement element, bool value) => element.SetValue(ShowTextValueProperty, value);

        /// <summary>
        /// Sets the StringFormat.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <param name="value">The Value.</param>
        [Description("Sets the StringFormat."), Category(PropertyCategory)]
        public static void SetStringFormat(UIElement element, string value) => element.SetValue(StringFormatProperty, value);
    }
}
