namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Enums;
    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    /// APSegmentElement Attached Properties.
    /// </summary>
    public static class APSegmentElement
    {
        /// <summary>
        /// The Property Category.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "APSegmentElement Properties";

        /// <summary>
        /// The SegmentPosition.
        /// </summary>
        public static readonly DependencyProperty SegmentPositionProperty =
            DependencyProperty.RegisterAttached(
                "SegmentPosition",
                typeof(SegmentPosition),
                typeof(APSegmentElement),
                new FrameworkPropertyMetadata(SegmentPosition.None));

        /// <summary>
        /// Gets the SegmentPosition.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <returns>The SegmentPosition.</returns>
        [Description("Gets the SegmentPosition."), Category(PropertyCategory)]
        public static SegmentPosition GetSegmentPosition(UIElement element) => (SegmentPosition)element.GetValue(SegmentPositionProperty);

        /// <summary>
        /// Sets the SegmentPosition.
        /// </summary>
        /// <param name="element">The Element.</param>
        /// <param name="value">The Value.</param>
        [Description("Sets the SegmentPosition."), Category(PropertyCategory)]
        public static void SetSegmentPosition(UIElement element, SegmentPosition value) => element.SetValue(SegmentPositionProperty, value);
    }
}
