namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.FormLayoutContainer
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// The class FormLayoutContainer represents a vertical form.
    /// FormLayoutElement is used as item wrapper.
    /// </summary>
    [Description("The class FormLayoutContainer represents a vertical form. FormLayoutElement is used as item wrapper. Powered by Dortelin.")]
    [TemplatePart(Name = "PART_Panel", Type = typeof(Panel))]
    public class FormLayoutContainer : ItemsControl
    {
        #region Fields

        /// <summary>
        /// Category identifier for Visual Studio property windows.
        /// </summary>
        private const String PROPERTY_CATEGORY = "Dortelin FormLayoutContainer Properties";

        /// <summary>
        /// Static property definition of dependency property <see cref="CornerRadius "/>.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(FormLayoutContainer), new FrameworkPropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Static property definition of dependency property <see cref="Header"/>.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(Object), typeof(FormLayoutContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Static property definition of dependency property <see cref="HeaderTemplate"/>.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(FormLayoutContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Static property definition of dependency property <see cref="HighlightBorderBrush"/>.
        /// </summary>
        public static readonly DependencyProperty HighlightBorderBrushProperty = DependencyProperty.Register("HighlightBorderBrush", typeof(Brush), typeof(FormLayoutContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Static property definition of dependency property <see cref="HighlightBorderThickness"/>.
        /// </summary>
        public static readonly DependencyProperty HighlightBorderThicknessProperty = DependencyProperty.Register("HighlightBorderThickness", typeof(Thickness), typeof(FormLayoutContainer), new FrameworkPropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Static property definition of dependency property <see cref="HighlightCornerRadius"/>.
        /// </summary>
        public static readonly DependencyProperty HighlightCornerRadiusProperty = DependencyProperty.Register("HighlightCornerRadius", typeof(CornerRadius), typeof(FormLayoutContainer), new FrameworkPropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Static property definition of dependency property <see cref="Icon"/>.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(FormLayoutContainer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Static property definition of dependency property <see cref="LabelControlMargin"/>.
        /// </summary>
        public static readonly DependencyProperty LabelControlMarginProperty = DependencyProperty.Register("LabelControlMargin", typeof(double), typeof(FormLayoutContainer), new FrameworkPropertyMetadata(10.0));

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="FormLayoutContainer"/> static type.
        /// </summary>
        static FormLayoutContainer()
        {
            // Makes WPF look up the default style by this type. The TemplatePart attribute
            // declares that a template is expected to hold a Panel named PART_Panel.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormLayoutContainer), new FrameworkPropertyMetadata(typeof(FormLayoutContainer)));
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the CornerRadius.
        /// </summary>
        [Description("Gets or sets the CornerRadius.")]
        [Category(PROPERTY_CATEGORY)]
        public CornerRadius CornerRadius
        {
            // Unboxing cannot fail: the property system stores only CornerRadius values for this
            // property, starting from CornerRadius(0).
            get { return (CornerRadius)(GetValue(CornerRadiusProperty)); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the form header.
        /// </summary>
        [Description("Gets or sets the form header.")]
        [Category(PROPERTY_CATEGORY)]
        public Object Header
        {
            // Typed Object, so the header can be plain text or a whole element, and no cast is
            // needed.
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HeaderTemplate.
        /// </summary>
        [Description("Gets or sets the HeaderTemplate.")]
        [Category(PROPERTY_CATEGORY)]
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)(GetValue(HeaderTemplateProperty)); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HighlightBorderBrushProperty.
        /// </summary>
        [Description("Gets or sets the HighlightBorderBrushProperty.")]
        [Category(PROPERTY_CATEGORY)]
        public Brush HighlightBorderBrush
        {
            // Defaults to null, and HighlightBorderThickness defaults to Thickness(0), with all
            // four sides zero.
            get { return (Brush)(GetValue(HighlightBorderBrushProperty)); }
            set { SetValue(HighlightBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HighlightBorderThickness.
        /// </summary>
        [Description(" Gets or sets the HighlightBorderThickness.")]
        [Category(PROPERTY_CATEGORY)]
        public Thickness HighlightBorderThickness
        {
            get { return (Thickness)(GetValue(HighlightBorderThicknessProperty)); }
            set { SetValue(HighlightBorderThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HightligtCornerRadius.
        /// </summary>
        [Description("Gets or sets the HightligtCornerRadius.")]
        [Category(PROPERTY_CATEGORY)]
        public CornerRadius HighlightCornerRadius
        {
            // Registered separately from CornerRadius, so the highlight and the container can be
            // rounded differently. Both default to 0.
            get { return (CornerRadius)(GetValue(HighlightCornerRadiusProperty)); }
            set { SetValue(HighlightCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IconProperty.
        /// </summary>
        [Description("Gets or sets the IconProperty.")]
        [Category(PROPERTY_CATEGORY)]
        public ImageSource Icon
        {
            // Defaults to null when no icon is assigned.
            get { return (ImageSource)(GetValue(IconProperty)); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the margin between label and control.
        /// </summary>
        [Description("Gets or sets the margin between label and control.")]
        [Category(PROPERTY_CATEGORY)]
        public Double LabelControlMargin
        {
            // Defaults to 10.0. The default must be a double literal, because an int 10 would not
            // match the registered type and registration would throw.
            get { return (Double)GetValue(LabelControlMarginProperty); }
            set { SetValue(LabelControlMarginProperty, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns>The element that is used to displaying the given item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Called for every item that IsItemItsOwnContainerOverride rejects, so each plain
            // item, such as a TextBox or a data object, becomes one row inside a new
            // FormLayoutElement.
            return new FormLayoutElement();
        }

        /// <summary>
        /// Items that already are FormLayoutElement serve as their own rows. Rows declared in XAML
        /// with their own Label and alignment therefore get no second wrapper. For example, a
        /// FormLayoutElement and a TextBox give two rows, and only the TextBox is wrapped.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is FormLayoutElement;
        }

        #endregion Methods
    }
}
