namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    /// APItemsControl Attached Properties.
    /// </summary>
    public static class APItemsControl
    {
        /// <summary>
        /// The Property Category.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer APItemsControl Properties";

        /// <summary>
        /// AreGroupsOpenByDefault.
        /// </summary>
        public static readonly DependencyProperty AreGroupsOpenByDefaultProperty =
            DependencyProperty.RegisterAttached("AreGroupsOpenByDefault", typeof(bool), typeof(APItemsControl), new FrameworkPropertyMetadata(default(bool)));

        /// <summary>
        /// Orientation.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.RegisterAttached(
            "Orientation",
            typeof(Orientation),
            typeof(APItemsControl),
            new FrameworkPropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// Gets the AreGroupsOpenByDefault.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <returns>The AreGroupsOpenByDefault.</returns>
        [Description("Gets the AreGroupsOpenByDefault."), Category(PropertyCategory)]
        public static bool GetAreGroupsOpenByDefault(UIElement element) => (bool)element.GetValue(AreGroupsOpenByDefaultProperty);

        /// <summary>
        /// Gets the Orientation.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <returns>The Orientation.</returns>
        [Description("Gets the Orientation."), Category(PropertyCategory)]
        public static Orientation GetOrientation(UIElement element) => (Orientation)element.GetValue(OrientationProperty);

        /// <summary>
        /// Sets the AreGroupsOpenByDefault.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <param name="value">The Value.</param>
        [Description("Sets the AreGroupsOpenByDefault."), Category(PropertyCategory)]
        public static void SetAreGroupsOpenByDefault(UIElement element, bool value) => element.SetValue(AreGroupsOpenByDefaultProperty, value);

        /// <summary>
        /// Sets the Orientation.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <param name="value">The Value.</param>
        [Description("Sets the Orientation."), Category(PropertyCategory)]
        public static void SetOrientation(UIElement element, Orientation value) => element.SetValue(OrientationProperty, value);
    }
}
