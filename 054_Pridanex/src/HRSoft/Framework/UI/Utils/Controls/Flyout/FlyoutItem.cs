/*
 * Templated content control that renders a flyout. Besides its content it carries a title, an
 * icon, corner, focus and highlight styling values, and four indicator parts taken from its
 * template. The placement classes read the indicator parts and the item's size through protected
 * internal members. Indicator visibility and two state flags are read-only dependency properties:
 * outside code can read or bind them, while subclasses and code in this assembly set them through
 * protected internal setters that use the keys. A class-wide command binding sends
 * Flyout.CloseCommand to the owning Flyout, so the Flyout property must be set for closing to
 * work.
 */
#region Usings

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using JetBrains.Annotations;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout
{
    /// <summary>
    ///     Flyout item is used by flyout to render the flyout.
    ///     Style the flyout item to change the visual appearance.
    /// </summary>
    [Description("Flyout item is used by flyout to render the flyout. Style the flyout item to change the visual appearance.")]
    [TemplatePart(Name = "PART_NorthIndicator", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_SouthIndicator", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_EastIndicator", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_WestIndicator", Type = typeof(FrameworkElement))]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1214:StaticReadonlyElementsMustAppearBeforeStaticNonReadonlyElements", Justification = "Reviewed.")]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed.")]
    public class FlyoutItem : ContentControl
    {
        #region Constants

        /// <summary>
        /// The Category attributes use this to group every property below under one heading in the
        /// designer's property grid.
        /// </summary>
        private const string PROPERTY_CATEGORY = "DORTELIN FlyoutItem Properties";

        #endregion

        #region Static Fields

        /// <summary>
        /// The default of zero gives square corners until a style sets a radius.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(FlyoutItem),
            new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Assigned in the static constructor. Holding a key allows SetValue on the read-only
        /// property, while the matching DependencyProperty field only allows reads and bindings.
        /// </summary>
        public static DependencyPropertyKey EastIndicatorVisibilityPropertyKey;

        public static readonly DependencyProperty EastIndicatorVisibilityProperty;

        /// <summary>
        /// Typed as Brush and null by default, so nothing is drawn until a style or caller sets it.
        /// </summary>
        public static readonly DependencyProperty FocusColorProperty = DependencyProperty.Register(
            "FocusColor",
            typeof(Brush),
            typeof(FlyoutItem),
            new PropertyMetadata(null));

        public static readonly DependencyProperty HighlightBorderBrushProperty = DependencyProperty.Register(
            "HighlightBorderBrush",
            typeof(Brush),
            typeof(FlyoutItem),
            new PropertyMetadata(null));

        /// <summary>
        /// Zero thickness by default, so no highlight border shows until a value is set.
        /// </summary>
        public static readonly DependencyProperty HighlightBorderThicknessProperty = DependencyProperty.Register(
            "HighlightBorderThickness",
            typeof(Thickness),
            typeof(FlyoutItem),
            new PropertyMetadata(new Thickness(0)));

        public static readonly DependencyProperty HighlightCornerRadiusProperty = DependencyProperty.Register(
            "HighlightCornerRadius",
            typeof(CornerRadius),
            typeof(FlyoutItem),
            new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Icon and Title are typed as object, so they accept any value the template can present;
        /// both default to null.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon",
            typeof(object),
            typeof(FlyoutItem),
            new FrameworkPropertyMetadata(null));

        public static DependencyPropertyKey IsLoadedAferUnloadedAndIsOpenPropertyKey;

        public static readonly DependencyProperty IsLoadedAferUnloadedAndIsOpenProperty;

        public static DependencyPropertyKey IsOpenForAnimationPropertyKey;

        public static readonly DependencyProperty IsOpenForAnimationProperty;

        public static DependencyPropertyKey NorthIndicatorVisibilityPropertyKey;

        public static readonly DependencyProperty NorthIndicatorVisibilityProperty;

        public static DependencyPropertyKey SouthIndicatorVisibilityPropertyKey;

        public static readonly DependencyProperty SouthIndicatorVisibilityProperty;

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(object),
            typeof(FlyoutItem),
            new FrameworkPropertyMetadata(null));

        public static DependencyPropertyKey WestIndicatorVisibilityPropertyKey;

        public static readonly DependencyProperty WestIndicatorVisibilityProperty;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Runs once before first use of the type. It points the default style key at FlyoutItem,
        /// so the theme style for this type supplies the template and its PART_ indicators. It then
        /// registers the read-only properties and installs the close command binding.
        /// </summary>
        static FlyoutItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlyoutItem), new FrameworkPropertyMetadata(typeof(FlyoutItem)));

            // Every indicator defaults to Visible, so hiding one means setting it through its key.
            EastIndicatorVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("EastIndicatorVisibility", typeof(Visibility), typeof(FlyoutItem), new FrameworkPropertyMetadata(Visibility.Visible));
            EastIndicatorVisibilityProperty = EastIndicatorVisibilityPropertyKey.DependencyProperty;

            // Both state flags default to false.
            IsLoadedAferUnloadedAndIsOpenPropertyKey = DependencyProperty.RegisterReadOnly("IsLoadedAferUnloadedAndIsOpen", typeof(bool), typeof(FlyoutItem), new FrameworkPropertyMetadata(false));
            IsLoadedAferUnloadedAndIsOpenProperty = IsLoadedAferUnloadedAndIsOpenPropertyKey.DependencyProperty;

            IsOpenForAnimationPropertyKey = DependencyProperty.RegisterReadOnly("IsOpenForAnimation", typeof(bool), typeof(FlyoutItem), new FrameworkPropertyMetadata(false));
            IsOpenForAnimationProperty = IsOpenForAnimationPropertyKey.DependencyProperty;

            NorthIndicatorVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("NorthIndicatorVisibility", typeof(Visibility), typeof(FlyoutItem), new FrameworkPropertyMetadata(Visibility.Visible));
            NorthIndicatorVisibilityProperty = NorthIndicatorVisibilityPropertyKey.DependencyProperty;

            SouthIndicatorVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("SouthIndicatorVisibility", typeof(Visibility), typeof(FlyoutItem), new FrameworkPropertyMetadata(Visibility.Visible));
            SouthIndicatorVisibilityProperty = SouthIndicatorVisibilityPropertyKey.DependencyProperty;

            WestIndicatorVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("WestIndicatorVisibility", typeof(Visibility), typeof(FlyoutItem), new FrameworkPropertyMetadata(Visibility.Visible));
            WestIndicatorVisibilityProperty = WestIndicatorVisibilityPropertyKey.DependencyProperty;

            // A class binding handles the command for every FlyoutItem instance without
            // per-instance CommandBindings; it fires only when the routed command reaches an item.
            CommandManager.RegisterClassCommandBinding(typeof(FlyoutItem), new CommandBinding(Flyout.CloseCommand, OnCloseCommand));
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the CornerRadius.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets the CornerRadius.")]
        [Category(PROPERTY_CATEGORY)]
        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)this.GetValue(CornerRadiusProperty);
            }
            set
            {
                this.SetValue(CornerRadiusProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the visibility of the East indicator.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets the visibility of the East indicator.")]
        [Category(PROPERTY_CATEGORY)]
        public Visibility EastIndicatorVisibility
        {
            get
            {
                return (Visibility)this.GetValue(EastIndicatorVisibilityProperty);
            }
            // The setter writes through the key because the public property field is read-only;
            // only subclasses and this assembly can call it.
            protected internal set
            {
                this.SetValue(EastIndicatorVisibilityPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the color of the focus border.
        /// </summary>
        [Description("Gets or sets the color of the focus border.")]
        [Category(PROPERTY_CATEGORY)]
        public Brush FocusColor
        {
            get
            {
                return (Brush)this.GetValue(FocusColorProperty);
            }
            set
            {
                this.SetValue(FocusColorProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the HighlightBorderBrushProperty.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets the HighlightBorderBrushProperty.")]
        [Category(PROPERTY_CATEGORY)]
        public Brush HighlightBorderBrush
        {
            get
            {
                return (Brush)this.GetValue(HighlightBorderBrushProperty);
            }
            set
            {
                this.SetValue(HighlightBorderBrushProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the HighlightBorderThickness.
        ///     This is a dependency property.
        /// </summary>
        [Description(" Gets or sets the HighlightBorderThickness.")]
        [Category(PROPERTY_CATEGORY)]
        public Thickness HighlightBorderThickness
        {
            get
            {
                return (Thickness)this.GetValue(HighlightBorderThicknessProperty);
            }
            set
            {
                this.SetValue(HighlightBorderThicknessProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the HightligtCornerRadius.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets the HightligtCornerRadius.")]
        [Category(PROPERTY_CATEGORY)]
        public CornerRadius HighlightCornerRadius
        {
            get
            {
                return (CornerRadius)this.GetValue(HighlightCornerRadiusProperty);
            }
            set
            {
                this.SetValue(HighlightCornerRadiusProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a icon.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets a icon.")]
        [Category(PROPERTY_CATEGORY)]
        public object Icon
        {
            get
            {
                return this.GetValue(IconProperty);
            }
            set
            {
                this.SetValue(IconProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets this special state.
        /// </summary>
        [Description("Gets or sets this special state.")]
        [Category(PROPERTY_CATEGORY)]
        public bool IsLoadedAferUnloadedAndIsOpen
        {
            get
            {
                return (bool)this.GetValue(IsLoadedAferUnloadedAndIsOpenProperty);
            }
            // Like the indicator visibilities, only the protected internal setter can change this;
            // outside code can only read or bind it.
            protected internal set
            {
                this.SetValue(IsLoadedAferUnloadedAndIsOpenPropertyKey, value);
            }
        }

        /// <summary>
        ///     Gets or sets the is open state for starting a animation.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets the is open state for starting a animation.")]
        [Category(PROPERTY_CATEGORY)]
        public bool IsOpenForAnimation
        {
            get
            {
                return (bool)this.GetValue(IsOpenForAnimationProperty);
            }
            // Read-only from outside, so style triggers can react to it but cannot set it.
            protected internal set
            {
                this.SetValue(IsOpenForAnimationPropertyKey, value);
            }
        }

        /// <summary>
        ///     Gets or sets the visibility of the north indicator.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets the visibility of the north indicator.")]
        [Category(PROPERTY_CATEGORY)]
        public Visibility NorthIndicatorVisibility
        {
            get
            {
                return (Visibility)this.GetValue(NorthIndicatorVisibilityProperty);
            }
            protected internal set
            {
                this.SetValue(NorthIndicatorVisibilityPropertyKey, value);
            }
        }

        /// <summary>
        ///     Gets or sets the visibility of the South indicator.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets the visibility of the South indicator.")]
        [Category(PROPERTY_CATEGORY)]
        public Visibility SouthIndicatorVisibility
        {
            get
            {
                return (Visibility)this.GetValue(SouthIndicatorVisibilityProperty);
            }
            protected internal set
            {
                this.SetValue(SouthIndicatorVisibilityPropertyKey, value);
            }
        }

        /// <summary>
        ///     Gets or sets a title.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets a title.")]
        [Category(PROPERTY_CATEGORY)]
        public object Title
        {
            get
            {
                return this.GetValue(TitleProperty);
            }
            set
            {
                this.SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the visibility of the West indicator.
        ///     This is a dependency property.
        /// </summary>
        [Description("Gets or sets the visibility of the West indicator.")]
        [Category(PROPERTY_CATEGORY)]
        public Visibility WestIndicatorVisibility
        {
            get
            {
                return (Visibility)this.GetValue(WestIndicatorVisibilityProperty);
            }
            protected internal set
            {
                this.SetValue(WestIndicatorVisibilityPropertyKey, value);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until OnApplyTemplate runs. It stays null if the template has no PART_EastIndicator
        /// or the part is not a FrameworkElement. The other three indicators behave the same way.
        /// </summary>
        protected internal FrameworkElement EastIndicator
        {
            get;
            private set;
        }

        /// <summary>
        /// Link to the owning flyout, assigned from outside; OnCloseCommand does nothing while it
        /// is null.
        /// </summary>
        protected internal Flyout Flyout
        {
            get;
            set;
        }

        protected internal FrameworkElement NorthIndicator
        {
            get;
            private set;
        }

        protected internal FrameworkElement SouthIndicator
        {
            get;
            private set;
        }

        protected internal FrameworkElement WestIndicator
        {
            get;
            private set;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Public read access to the protected internal Flyout link.
        /// </summary>
        public Flyout GetFlyout()
        {
            return this.Flyout;
        }

        /// <summary>
        /// Reads all four parts again on every template application, so a new template replaces or
        /// clears earlier references. The as casts turn a missing or wrongly typed part into null
        /// instead of throwing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.NorthIndicator = this.GetTemplateChild("PART_NorthIndicator") as FrameworkElement;
            this.SouthIndicator = this.GetTemplateChild("PART_SouthIndicator") as FrameworkElement;
            this.EastIndicator = this.GetTemplateChild("PART_EastIndicator") as FrameworkElement;
            this.WestIndicator = this.GetTemplateChild("PART_WestIndicator") as FrameworkElement;
        }

        #endregion

        #region Methods

        private static void OnCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The class binding fires on the item itself, so sender is that FlyoutItem; closing is
            // handed to the owning Flyout.
            var flyoutItem = sender as FlyoutItem;
            if (flyoutItem.Flyout != null)
            {
                flyoutItem.Flyout.CloseByFlyoutItem();
            }
        }

        #endregion
    }
}
