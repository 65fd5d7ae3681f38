namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.PopupButton {
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// A popup button.
    /// </summary>
    [TemplatePart(Name = "PART_PopupButton", Type = typeof(ButtonBase))]
    public class PopupButton : ContentControl {
        /// <summary>
        /// Represents the property category.
        /// </summary>
        private const string PropertyCategory = "Customer MainMenu Properties";

        /// <summary>
        /// Represents the dependency property of the button content.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty;

        /// <summary>
        /// Represents the dependency property of the button content template.
        /// </summary>
        public static readonly DependencyProperty ButtonContentTemplateProperty;

        /// <summary>
        /// Represents the close popup command.
        /// </summary>
        public static readonly RoutedCommand ClosePopupCommand;

        /// <summary>
        /// Represents the dependency property of the is dropdown open state.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty;

        /// <summary>
        /// Represents the dependency property of the max dropdown height.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty;

        /// <summary>
        /// Initializes static members of the <see cref="PopupButton"/> class.
        /// </summary>
        static PopupButton() {
            // This is kept apart from the inherited Content, so the button face and Content can
            // hold different objects.
            ButtonContentProperty = DependencyProperty.Register(
                "ButtonContent",
                typeof(object),
                typeof(PopupButton),
                new FrameworkPropertyMetadata(null)
                );

            ButtonContentTemplateProperty = DependencyProperty.Register(
                "ButtonContentTemplate",
                typeof(DataTemplate),
                typeof(PopupButton),
                new FrameworkPropertyMetadata(null)
                );

            // The command must be created before the class binding below, because that binding
            // captures this instance.
            ClosePopupCommand = new RoutedCommand("ClosePopupCommand", typeof(PopupButton));

            // The property is registered without BindsTwoWayByDefault, so bindings to it are
            // one-way unless a mode is given.
            IsDropDownOpenProperty = DependencyProperty.Register(
                "IsDropDownOpen",
                typeof(bool),
                typeof(PopupButton),
                new FrameworkPropertyMetadata(false)
                );

            // The default height is 400 device-independent units, which is about four inches at 96
            // per inch.
            MaxDropDownHeightProperty = DependencyProperty.Register(
                "MaxDropDownHeight",
                typeof(double),
                typeof(PopupButton),
                new FrameworkPropertyMetadata(400d)
                );

            // Without this, the ContentControl style would apply instead of the PopupButton theme
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupButton), new FrameworkPropertyMetadata(typeof(PopupButton)));
            // A class binding lets ClosePopupCommand raised from anywhere inside a PopupButton
            // close the nearest one, with no per-instance binding. The handler receives that
            // PopupButton as sender, which the cast in ExecuteClosePopupCommand relies on.
            CommandManager.RegisterClassCommandBinding(typeof(PopupButton), new CommandBinding(ClosePopupCommand, ExecuteClosePopupCommand));
        }

        /// <summary>
        /// Gets or sets the button content.
        /// </summary>
        [Description("Gets or sets the button content.")]
        [Category(PropertyCategory)]
        public object ButtonContent {
            get {
                return GetValue(ButtonContentProperty);
            }

            set {
                SetValue(ButtonContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the button content template.
        /// </summary>
        [Description("Gets or sets the button content template.")]
        [Category(PropertyCategory)]
        public DataTemplate ButtonContentTemplate {
            get {
                return (DataTemplate)GetValue(ButtonContentTemplateProperty);
            }

            set {
                SetValue(ButtonContentTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the is dropdown open state.
        /// </summary>
        [Description("Gets or sets the is dropdown open state.")]
        [Category(PropertyCategory)]
        public bool IsDropDownOpen {
            get {
                return (bool)GetValue(IsDropDownOpenProperty);
            }

            set {
                SetValue(IsDropDownOpenProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the max drop down height.
        /// </summary>
        [Description("Gets or sets the max drop down height.")]
        [Category(PropertyCategory)]
        public double MaxDropDownHeight {
            get {
                return (double)GetValue(MaxDropDownHeightProperty);
            }

            set {
                SetValue(MaxDropDownHeightProperty, value);
            }
        }

        /// <summary>
        /// Executes the close popup command.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The parameter containing additional informations.</param>
        private static void ExecuteClosePopupCommand(object sender, ExecutedRoutedEventArgs e) {
            ((PopupButton)sender).IsDropDownOpen = false;
        }
    }
}
