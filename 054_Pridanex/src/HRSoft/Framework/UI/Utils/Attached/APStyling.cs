namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    ///     The APStyling class contains attached properties.
    /// </summary>
    public static class APStyling
    {
        #region Constants

        /// <summary>
        /// Group name used by the Category attribute on every accessor below; renaming it moves all
        /// of these properties into a different designer group.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "APStyling Properties";

        #endregion Constants

        #region Fields

        /// <summary>
        /// The AdditionalContentProperty.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.RegisterAttached(
            "AdditionalContent",
            typeof(object),
            typeof(APStyling),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The AdditionalContentTemplateProperty.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentTemplateProperty = DependencyProperty.RegisterAttached(
            "AdditionalContentTemplate",
            typeof(DataTemplate),
            typeof(APStyling),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The BackgroundOpacityProperty.
        /// </summary>
        public static readonly DependencyProperty BackgroundOpacityProperty = DependencyProperty.RegisterAttached(
            "BackgroundOpacity",
            typeof(double),
            typeof(APStyling),
            new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// The CornerRadiusProperty.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(APStyling),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The DefaultContentTemplateProperty.
        /// </summary>
        public static readonly DependencyProperty DefaultContentTemplateProperty = DependencyProperty.RegisterAttached(
            "DefaultContentTemplate",
            typeof(DataTemplate),
            typeof(APStyling),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The HighlightBackground.
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty = DependencyProperty.RegisterAttached(
            "HighlightBackground",
            typeof(Brush),
            typeof(APStyling),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The HighlightBorderBrushProperty.
        /// </summary>
        public static readonly DependencyProperty HighlightBorderBrushProperty = DependencyProperty.RegisterAttached(
            "HighlightBorderBrush",
            typeof(Brush),
            typeof(APStyling),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The HighlightBorderThicknessProperty.
        /// </summary>
        public static readonly DependencyProperty HighlightBorderThicknessProperty = DependencyProperty.RegisterAttached(
            "HighlightBorderThickness",
            typeof(Thickness),
            typeof(APStyling),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The HighlightCornerRadiusProperty.
        /// </summary>
        public static readonly DependencyProperty HighlightCornerRadiusProperty = DependencyProperty.RegisterAttached(
            "HighlightCornerRadius",
            typeof(CornerRadius),
            typeof(APStyling),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The IsFocusedHelperProperty.
        /// </summary>
        public static readonly DependencyProperty IsFocusedHelperProperty = DependencyProperty.RegisterAttached(
            "IsFocusedHelper",
            typeof(bool),
            typeof(APStyling),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The IsMouseOverHelperProperty.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverHelperProperty = DependencyProperty.RegisterAttached(
            "IsMouseOverHelper",
            typeof(bool),
            typeof(APStyling),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The IsSelectedHelperProperty.
        /// </summary>
        public static readonly DependencyProperty IsSelectedHelperProperty = DependencyProperty.RegisterAttached(
            "IsSelectedHelper",
            typeof(bool),
            typeof(APStyling),
            new FrameworkPropertyMetadata(false));

        #endregion Fields

        #region Methods

        /// <summary>
        /// Gets the AdditionalContent.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The AdditionalContentProperty value.</returns>
        [Description("Gets the AdditionalContent.")]
        [Category(PropertyCategory)]
        public static object GetAdditionalContent(UIElement element)
        {
            // Unset elements return null. The property has no validation or coercion callback, so
            // any object can be stored and the reader decides how to show it.
            return element.GetValue(AdditionalContentProperty);
        }

        /// <summary>
        /// Gets the AdditionalContentTemplate.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The AdditionalContentTemplateProperty value.</returns>
        [Description("Gets the AdditionalContentTemplate.")]
        [Category(PropertyCategory)]
        public static DataTemplate GetAdditionalContentTemplate(UIElement element)
        {
            // Returns null when unset; the template is stored independently of AdditionalContent
            // and neither one requires the other.
            return (DataTemplate)element.GetValue(AdditionalContentTemplateProperty);
        }

        /// <summary>
        /// Gets the BackgroundOpacity.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The BackgroundOpacityProperty value.</returns>
        [Description("Gets the BackgroundOpacity.")]
        [Category(PropertyCategory)]
        public static double GetBackgroundOpacity(UIElement element)
        {
            // Returns 1.0 when unset. No coercion is registered, so values outside 0 to 1 are
            // stored as given and passed to whatever reads them.
            return (double)element.GetValue(BackgroundOpacityProperty);
        }

        /// <summary>
        /// Gets the CornerRadius.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The CornerRadiusProperty value.</returns>
        [Description("Gets the CornerRadius.")]
        [Category(PropertyCategory)]
        public static CornerRadius GetCornerRadius(UIElement element)
        {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        /// <summary>
        /// Gets the DefaultContentTemplate.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The DefaultContentTemplateProperty value.</returns>
        [Description("Gets the DefaultContentTemplate.")]
        [Category(PropertyCategory)]
        public static DataTemplate GetDefaultContentTemplate(UIElement element)
        {
            // Returns null when unset; no fallback to AdditionalContentTemplate or any other value
            // happens here.
            return (DataTemplate)element.GetValue(DefaultContentTemplateProperty);
        }
        /// <summary>
        /// Gets the HighlightBackground.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The HighlightBackground value.</returns>
        [Description("Gets the HighlightBackground.")]
        [Category(PropertyCategory)]
        public static Brush GetHighlightBackground(UIElement element)
        {
            // Returns null when unset, so templates reading it must cope with no brush.
            return (Brush)element.GetValue(HighlightBackgroundProperty);
        }

        /// <summary>
        /// Gets the HighlightBorderBrush.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The HighlightBorderBrushProperty value.</returns>
        [Description("Gets the HighlightBorderBrush.")]
        [Category(PropertyCategory)]
        public static Brush GetHighlightBorderBrush(UIElement element)
        {
            // Returns null when unset. None of these properties inherit, so a value set on a
            // container does not reach its children.
            return (Brush)element.GetValue(HighlightBorderBrushProperty);
        }

        /// <summary>
        /// Gets the HighlightBorderThickness.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The HighlightBorderThicknessProperty value.</returns>
        [Description("Gets the HighlightBorderThickness.")]
        [Category(PropertyCategory)]
        public static Thickness GetHighlightBorderThickness(UIElement element)
        {
            return (Thickness)element.GetValue(HighlightBorderThicknessProperty);
        }

        /// <summary>
        /// Gets the HighlightCornerRadius.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The HighlightCornerRadiusProperty value.</returns>
        [Description("Gets the HighlightCornerRadius.")]
        [Category(PropertyCategory)]
        public static CornerRadius GetHighlightCornerRadius(UIElement element)
        {
            return (CornerRadius)element.GetValue(HighlightCornerRadiusProperty);
        }

        /// <summary>
        /// Gets the IsFocusedHelper.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The IsFocusedHelperProperty value.</returns>
        [Description("Gets the IsFocusedHelper.")]
        [Category(PropertyCategory)]
        public static bool GetIsFocusedHelper(UIElement element)
        {
            // Returns false when unset. Nothing in this class writes the value, so it changes only
            // when a style, trigger or other code sets it.
            return (bool)element.GetValue(IsFocusedHelperProperty);
        }

        /// <summary>
        /// Gets the IsMouseOverHelper.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The IsMouseOverHelperProperty value.</returns>
        [Description("Gets the IsMouseOverHelper.")]
        [Category(PropertyCategory)]
        public static bool GetIsMouseOverHelper(UIElement element)
        {
            // Returns false when unset; like the other helper flags it is plain storage with no
            // change callback.
            return (bool)element.GetValue(IsMouseOverHelperProperty);
        }

        /// <summary>
        /// Gets the IsSelectedHelper.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The IsSelectedHelperProperty value.</returns>
        [Description("Gets the IsSelectedHelper.")]
        [Category(PropertyCategory)]
        public static bool GetIsSelectedHelper(UIElement element)
        {
            // Returns false when unset; setting it triggers no behaviour here, only what reads it
            // reacts.
            return (bool)element.GetValue(IsSelectedHelperProperty);
        }

        /// <summary>
        /// Sets the AdditionalContent.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="AdditionalContentProperty" /> property.</param>
        [Description("Sets the AdditionalContent.")]
        [Category(PropertyCategory)]
        public static void SetAdditionalContent(UIElement element, object value)
        {
            // Stored as a local value, which takes precedence over style setters and style
            // triggers for this element.
            element.SetValue(AdditionalContentProperty, value);
        }

        /// <summary>
        /// Sets the AdditionalContentTemplate.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="AdditionalContentTemplateProperty" /> property.</param>
        [Description("Sets the AdditionalContentTemplate.")]
        [Category(PropertyCategory)]
        public static void SetAdditionalContentTemplate(UIElement element, DataTemplate value)
        {
            element.SetValue(AdditionalContentTemplateProperty, value);
        }

        /// <summary>
        /// Sets the BackgroundOpacity.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="BackgroundOpacityProperty" /> property.</param>
        [Description("Sets the BackgroundOpacity.")]
        [Category(PropertyCategory)]
        public static void SetBackgroundOpacity(UIElement element, double value)
        {
            // A local value here outranks any style that sets BackgroundOpacity on the same
            // element.
            element.SetValue(BackgroundOpacityProperty, value);
        }

        /// <summary>
        /// Sets the CornerRadius.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="CornerRadiusProperty" /> property.</param>
        [Description("Sets the CornerRadius.")]
        [Category(PropertyCategory)]
        public static void SetCornerRadius(UIElement element, CornerRadius value)
        {
            element.SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Sets the DefaultContentTemplate.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="DefaultContentTemplateProperty" /> property.</param>
        [Description("Sets the DefaultContentTemplate.")]
        [Category(PropertyCategory)]
        public static void SetDefaultContentTemplate(UIElement element, DataTemplate value)
        {
            element.SetValue(DefaultContentTemplateProperty, value);
        }

        /// <summary>
        /// Sets the HighlightBackground.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">the value for the <see cref="HighlightBackgroundProperty" /> property.</param>
        [Description("Sets the HighlightBackground.")]
        [Category(PropertyCategory)]
        public static void SetHighlightBackground(UIElement element, Brush value)
        {
            // A local value outranks style setters, so a style trigger cannot override a highlight
            // brush set directly on the element.
            element.SetValue(HighlightBackgroundProperty, value);
        }

        /// <summary>
        /// Sets the HighlightBorderBrush.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="HighlightBorderBrushProperty" /> property.</param>
        [Description("Sets the HighlightBorderBrush.")]
        [Category(PropertyCategory)]
        public static void SetHighlightBorderBrush(UIElement element, Brush value)
        {
            element.SetValue(HighlightBorderBrushProperty, value);
        }

        /// <summary>
        /// Sets the HighlightBorderThickness.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="HighlightBorderThicknessProperty" /> property.</param>
        [Description("Sets the HighlightBorderThickness.")]
        [Category(PropertyCategory)]
        public static void SetHighlightBorderThickness(UIElement element, Thickness value)
        {
            element.SetValue(HighlightBorderThicknessProperty, value);
        }

        /// <summary>
        /// Sets the HighlightCornerRadius.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="HighlightCornerRadiusProperty" /> property.</param>
        [Description("Sets the HighlightCornerRadius.")]
        [Category(PropertyCategory)]
        public static void SetHighlightCornerRadius(UIElement element, CornerRadius value)
        {
            element.SetValue(HighlightCornerRadiusProperty, value);
        }

        /// <summary>
        /// Sets the IsFocusedHelper.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="IsFocusedHelperProperty" /> property.</param>
        [Description("Sets the IsFocusedHelper.")]
        [Category(PropertyCategory)]
        public static void SetIsFocusedHelper(UIElement element, bool value)
        {
            // Setting the helper flag locally pins it; style triggers on the same element can no
            // longer change it.
            element.SetValue(IsFocusedHelperProperty, value);
        }

        /// <summary>
        /// Sets the IsMouseOverHelper.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="IsMouseOverHelperProperty" /> property.</param>
        [Description("Sets the IsMouseOverHelper.")]
        [Category(PropertyCategory)]
        public static void SetIsMouseOverHelper(UIElement element, bool value)
        {
            element.SetValue(IsMouseOverHelperProperty, value);
        }

        /// <summary>
        /// Sets the IsSelectedHelper.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="IsSelectedHelperProperty" /> property.</param>
        [Description("Sets the IsSelectedHelper.")]
        [Category(PropertyCategory)]
        public static void SetIsSelectedHelper(UIElement element, bool value)
        {
            element.SetValue(IsSelectedHelperProperty, value);
        }

        #endregion Methods
    }
}
