namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    /// <summary>
    /// Holds an inheriting tooltip description, so one value set on a container can serve every
    /// descendant.
    /// </summary>
    public static class APToolTip
    {
        #region Constants

        /// <summary>
        /// Group name used by the Category attributes to place these accessors in designer property
        /// grids.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer ToolTip Properties";

        #endregion Constants

        #region Fields

        /// <summary>
        ///     The APToolTip Description.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.RegisterAttached(
            "Description", // the name of the property
            typeof(string), // the property type
            typeof(APToolTip), // the owner type
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits));

        #endregion Fields

        #region Methods

        /// <summary>
        /// Gets the ToolTip Description
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The DescriptionProperty value.</returns>
        [Description("Gets the ToolTip Description")]
        [Category(PropertyCategory)]
        public static string GetDescription(UIElement element)
        {
            // Without a local value this returns the nearest ancestor's value, because the
            // property inherits; it falls back to an empty string when no ancestor sets one.
            return (string)element.GetValue(DescriptionProperty);
        }

        /// <summary>
        /// Sets the ToolTip Description
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="DescriptionProperty"/> property.</param>
        [Description("Sets the ToolTip Description")]
        [Category(PropertyCategory)]
        public static void SetDescription(UIElement element, string value)
        {
            // A value set here also becomes the inherited value for this element's descendants,
            // unless they set their own.
            element.SetValue(DescriptionProperty, value);
        }

        #endregion Methods
    }
}
