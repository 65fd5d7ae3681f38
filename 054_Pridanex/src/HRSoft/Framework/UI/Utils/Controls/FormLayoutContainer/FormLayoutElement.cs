namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.FormLayoutContainer
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The class FormLayoutElement represents a row within a vertical form (FormLayoutContainer).
    /// </summary>
    [Description("The class FormLayoutElement represents a row within a vertical form (FormLayoutContainer). Powered by Dortelin.")]
    public class FormLayoutElement : ContentControl
    {
        #region Fields

        /// <summary>
        /// Category identifier for Visual Studio property windows.
        /// </summary>
        private const String PROPERTY_CATEGORY = "Dortelin FormLayoutElement Properties";

        /// <summary>
        /// Static property definition of dependency property <see cref="ControlHorizontalAlignment "/>.
        /// </summary>
        public static readonly DependencyProperty ControlHorizontalAlignmentProperty = DependencyProperty.Register("ControlHorizontalAlignment", typeof(HorizontalAlignment), typeof(FormLayoutElement), new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));

        /// <summary>
        /// Static property definition of dependency property <see cref="ControlMargin"/>.
        /// </summary>
        public static readonly DependencyProperty ControlMarginProperty = DependencyProperty.Register("ControlMargin", typeof(Thickness), typeof(FormLayoutElement), new FrameworkPropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Static property definition of dependency property <see cref="ControlVerticalAlignment"/>.
        /// </summary>
        public static readonly DependencyProperty ControlVerticalAlignmentProperty = DependencyProperty.Register("ControlVerticalAlignment", typeof(VerticalAlignment), typeof(FormLayoutElement), new FrameworkPropertyMetadata(VerticalAlignment.Center));

        /// <summary>
        /// Static property definition of dependency property <see cref="IsRequired"/>.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register("IsRequired", typeof(Boolean), typeof(FormLayoutElement), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Static property definition of dependency property <see cref="LabelHorizontalAlignment"/>.
        /// </summary>
        public static readonly DependencyProperty LabelHorizontalAlignmentProperty = DependencyProperty.Register("LabelHorizontalAlignment", typeof(HorizontalAlignment), typeof(FormLayoutElement), new FrameworkPropertyMetadata(HorizontalAlignment.Right));

        /// <summary>
        /// Static property definition of dependency property <see cref="LabelMargin"/>.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty = DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(FormLayoutElement), new FrameworkPropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Static property definition of dependency property <see cref="Label "/>.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(Object), typeof(FormLayoutElement), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Static property definition of dependency property <see cref="LabelVerticalAlignment"/>.
        /// </summary>
        public static readonly DependencyProperty LabelVerticalAlignmentProperty = DependencyProperty.Register("LabelVerticalAlignment", typeof(VerticalAlignment), typeof(FormLayoutElement), new FrameworkPropertyMetadata(VerticalAlignment.Center));

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="FormLayoutElement"/> static type.
        /// </summary>
        static FormLayoutElement()
        {
            // Makes WPF look up the default style by this type. Without it the row would use the
            // ContentControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormLayoutElement), new FrameworkPropertyMetadata(typeof(FormLayoutElement)));
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the horizontal alignment of the control.
        /// </summary>
        [Description("Gets or sets the horizontal alignment of the control.")]
        [Category(PROPERTY_CATEGORY)]
        public HorizontalAlignment ControlHorizontalAlignment
        {
            // The row's input is the ContentControl's Content, and these Control properties
            // describe it, while the Label properties describe the caption. The default here is
            // Stretch.
            get { return (HorizontalAlignment)(GetValue(ControlHorizontalAlignmentProperty)); }
            set { SetValue(ControlHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the margin of the form control.
        /// </summary>
        [Description("Gets or sets the margin of the form control.")]
        [Category(PROPERTY_CATEGORY)]
        public Thickness ControlMargin
        {
            // Defaults to Thickness(0), with all four sides zero, the same as LabelMargin.
            get { return (Thickness)(GetValue(ControlMarginProperty)); }
            set { SetValue(ControlMarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of the control.
        /// </summary>
        [Description("Gets or sets the vertical alignment of the control.")]
        [Category(PROPERTY_CATEGORY)]
        public VerticalAlignment ControlVerticalAlignment
        {
            // Defaults to Center, the same as LabelVerticalAlignment.
            get { return (VerticalAlignment)(GetValue(ControlVerticalAlignmentProperty)); }
            set { SetValue(ControlVerticalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the is required.
        /// </summary>
        [Description("Gets or sets the is required.")]
        [Category(PROPERTY_CATEGORY)]
        public Boolean IsRequired
        {
            // Defaults to false. The cast cannot fail because only Boolean values are accepted for
            // this property.
            get { return (Boolean)(GetValue(IsRequiredProperty)); }
            set { SetValue(IsRequiredProperty, value); }
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        [Description("Gets or sets the label.")]
        [Category(PROPERTY_CATEGORY)]
        public Object Label
        {
            // Typed Object, so the caption can be a string or any element. It is null by default.
            get { return GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of the label.
        /// </summary>
        [Description("Gets or sets the horizontal alignment of the label.")]
        [Category(PROPERTY_CATEGORY)]
        public HorizontalAlignment LabelHorizontalAlignment
        {
            // Defaults to Right, whereas ControlHorizontalAlignment defaults to Stretch.
            get { return (HorizontalAlignment)(GetValue(LabelHorizontalAlignmentProperty)); }
            set { SetValue(LabelHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the margin of the label.
        /// </summary>
        [Description("Gets or sets the margin of the label.")]
        [Category(PROPERTY_CATEGORY)]
        public Thickness LabelMargin
        {
            // Set the value through this wrapper or the dependency property. XAML and bindings use
            // the latter directly, so logic added to these accessors would not run for them.
            get { return (Thickness)(GetValue(LabelMarginProperty)); }
            set { SetValue(LabelMarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of the label.
        /// </summary>
        [Description("Gets or sets the vertical alignment of the label.")]
        [Category(PROPERTY_CATEGORY)]
        public VerticalAlignment LabelVerticalAlignment
        {
            get { return (VerticalAlignment)(GetValue(LabelVerticalAlignmentProperty)); }
            set { SetValue(LabelVerticalAlignmentProperty, value); }
        }

        #endregion Properties
    }
}
