namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.TemperatureChart
{
    using Pridanex.HRSoft.Framework.UI.Utils.DataTypes;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The TemperaturePointItem represents a partPoint on the temperature partPoint
    /// </summary>
    [Description("The TemperaturePointItem represents a partPoint on the temperature partPoint")]
    [TemplatePart(Name = "PART_Point", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_TemperatureTextBox", Type = typeof(TextBox))]
    public class TemperaturePointItem : TemperatureItemBase
    {
        #region Fields

        /// <summary>
        /// Shared by the Category attributes below.
        /// </summary>
        private const string PropertyCategory = "Customer TemperaturePointItem Properties";

        /// <summary>
        /// The <see cref="RoutedEvent"/> for the Draged event
        /// </summary>
        public static readonly RoutedEvent DragedEvent = EventManager.RegisterRoutedEvent(
            "Draged",
            RoutingStrategy.Bubble,
            typeof(EventHandler),
            typeof(TemperaturePointItem));

        /// <summary>
        /// The <see cref="RoutedEvent"/> for the Droped event
        /// </summary>
        public static readonly RoutedEvent DropedEvent = EventManager.RegisterRoutedEvent(
            "Droped",
            RoutingStrategy.Bubble,
            typeof(EventHandler),
            typeof(TemperaturePointItem));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the IsExtraPoint 
        /// </summary>
        public static readonly DependencyProperty IsExtraPointProperty = DependencyProperty.Register(
            "IsExtraPoint",
            typeof(bool),
            typeof(TemperaturePointItem),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the IsPressed 
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
            "IsPressed",
            typeof(bool),
            typeof(TemperaturePointItem),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the Label 
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(TemperaturePointItem),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the Temperature 
        /// </summary>
        public static readonly DependencyProperty TemperatureProperty = DependencyProperty.Register(
            "Temperature",
            typeof(int),
            typeof(TemperaturePointItem),
            new FrameworkPropertyMetadata(0));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the TemperatureUnit 
        /// </summary>
        public static readonly DependencyProperty TemperatureUnitProperty = DependencyProperty.Register(
            "TemperatureUnit",
            typeof(string),
            typeof(TemperaturePointItem),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Null until OnApplyTemplate runs, and it stays null if the template has no PART_Point.
        /// </summary>
        private FrameworkElement partPoint;

        /// <summary>
        /// Stays null if the template part is missing or is not a TextBox, because of the "as"
        /// cast.
        /// </summary>
        private TextBox partTemperatureTextBox;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="TemperaturePointItem"/> class.
        /// </summary> 
        static TemperaturePointItem()
        {
            // Makes the control use a theme style keyed on this type instead of the plain Control
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (TemperaturePointItem), new FrameworkPropertyMetadata(typeof (TemperaturePointItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemperaturePointItem" /> class.
        /// </summary>
        public TemperaturePointItem()
        {
            // These handlers run on every load and unload of the instance.
            Loaded += OnLoad;
            Unloaded += OnUnload;
        }

        #endregion

        #region Delegates, Events

        /// <summary>
        /// Has the same signature as RoutedEventHandler. It is the handler type registered for both
        /// routed events, and AddHandler rejects handlers of an incompatible type.
        /// </summary>
        public delegate void EventHandler(object sender, RoutedEventArgs args);

        /// <summary>
        /// Occurs when the point part of this control is dragged.
        /// </summary>
        [Description("This event occurs when the partPoint part of this control ist draged")]
        [Category(PropertyCategory)]
        public event EventHandler Draged
        {
            add
            {
                // Both events bubble, so a parent chart can handle them for all items at once
                // instead of subscribing to each item.
                AddHandler(DragedEvent, value);
            }

            remove
            {
                RemoveHandler(DragedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the point part of this control is dropped.
        /// </summary>
        [Description("This event occurs when the partPoint part of this control ist droped")]
        [Category(PropertyCategory)]
        public event EventHandler Droped
        {
            add
            {
                AddHandler(DropedEvent, value);
            }

            remove
            {
                RemoveHandler(DropedEvent, value);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets is extra point.
        /// </summary>
        [Description("Gets or sets is extra point.")]
        [Category(PropertyCategory)]
        public bool IsExtraPoint
        {
            get
            {
                return (bool)GetValue(IsExtraPointProperty);
            }

            set
            {
                SetValue(IsExtraPointProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets is pressed.
        /// </summary>
        [Description("Gets or sets is pressed.")]
        [Category(PropertyCategory)]
        public bool IsPressed
        {
            get
            {
                // True from a left-button press on the point part until the matching release. Only
                // DragItem and DropItem set it.
                return (bool)GetValue(IsPressedProperty);
            }

            private set
            {
                SetValue(IsPressedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        [Description("Gets or sets the label.")]
        [Category(PropertyCategory)]
        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }

            set
            {
                SetValue(LabelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        [Description("Gets or sets the temperature.")]
        [Category(PropertyCategory)]
        public int Temperature
        {
            get
            {
                return (int)GetValue(TemperatureProperty);
            }

            set
            {
                SetValue(TemperatureProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the temperature unit.
        /// </summary>
        [Description("Gets or sets the temperature unit.")]
        [Category(PropertyCategory)]
        public string TemperatureUnit
        {
            get
            {
                return (string)GetValue(TemperatureUnitProperty);
            }

            set
            {
                SetValue(TemperatureUnitProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Only the point's mouse handlers are subscribed here. The text box handlers are wired in
        /// AttachHandlers on each load.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            partPoint = GetTemplateChild("PART_Point") as FrameworkElement;
            partTemperatureTextBox = GetTemplateChild("PART_TemperatureTextBox") as TextBox;

            // Without a point part nothing can be dragged, so no handlers are wired.
            if (partPoint == null)
            {
                return;
            }

            partPoint.MouseLeftButtonDown += DragItem;
            partPoint.MouseLeftButtonUp += DropItem;
        }

        /// <summary>
        /// if the Item isEnabled, so you can drag the partPoint
        /// </summary>
        protected void DragItem(object sender, MouseButtonEventArgs e)
        {
            // Disabled items and extra points never enter the pressed or editing state and raise
            // no Draged event.
            if (!IsEnabled || IsExtraPoint)
            {
                return;
            }

            // The sender is the point part that raised the mouse event.
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            IsPressed = true;

            // Focus is cleared before IsEditing is set. Clearing it can fire the text box's
            // LostKeyboardFocus handler, which sets IsEditing to false; in the reverse order that
            // handler would undo the flag. Clearing the focus scope's element as well keeps
            // logical focus from returning to the text box later.
            var focusedElement = Keyboard.FocusedElement as DependencyObject;
            if (focusedElement != null)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(focusedElement), null);
                Keyboard.ClearFocus();
            }

            IsEditing = true;

            // Capture lets MouseLeftButtonUp reach the point even when the pointer has left it
            // during the drag. Without capture DropItem would not run, and IsPressed and IsEditing
            // would stay true.
            element.CaptureMouse();
            // Draged passes the DataContext through CustomEventArgs. Droped passes plain
            // RoutedEventArgs, so its handlers get no data through the args.
            RaiseEvent(new CustomEventArgs(DragedEvent, this, DataContext));
        }

        /// <summary>
        /// if the Item isEnabled, so you can drop the partPoint
        /// </summary>
        protected void DropItem(object sender, MouseButtonEventArgs e)
        {
            // Same gate as DragItem.
            if (!IsEnabled || IsExtraPoint)
            {
                return;
            }

            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            IsPressed = false;
            IsEditing = false;

            // Releases the capture taken in DragItem.
            element.ReleaseMouseCapture();
            RaiseEvent(new RoutedEventArgs(DropedEvent, this));
        }

        /// <summary>
        /// Handlers are wired all or nothing: both parts must be present.
        /// </summary>
        private bool ArePartsAvailable()
        {
            return partTemperatureTextBox != null &&
                   partPoint != null;
        }

        private void AttachHandlers()
        {
            if (!ArePartsAvailable())
            {
                return;
            }

            partPoint.MouseLeftButtonDown -= DragItem;
            partPoint.MouseLeftButtonUp -= DropItem;
            partPoint.MouseLeftButtonDown += DragItem;
            partPoint.MouseLeftButtonUp += DropItem;

            partTemperatureTextBox.MouseEnter += OnPartTemperatureTextBoxMouseEnter;
            partTemperatureTextBox.MouseLeave += OnPartTemperatureTextBoxMouseLeave;

            partTemperatureTextBox.GotKeyboardFocus += OnPartTemperatureTextBoxGotKeyboardFocus;
            partTemperatureTextBox.LostKeyboardFocus += OnPartTemperatureTextBoxLostKeyboardFocus;
        }

        private void DettachHandlers()
        {
            if (!ArePartsAvailable())
            {
                return;
            }

            partPoint.MouseLeftButtonDown -= DragItem;
            partPoint.MouseLeftButtonUp -= DropItem;

            partTemperatureTextBox.MouseEnter -= OnPartTemperatureTextBoxMouseEnter;
            partTemperatureTextBox.MouseLeave -= OnPartTemperatureTextBoxMouseLeave;

            partTemperatureTextBox.GotKeyboardFocus -= OnPartTemperatureTextBoxGotKeyboardFocus;
            partTemperatureTextBox.LostKeyboardFocus -= OnPartTemperatureTextBoxLostKeyboardFocus;
        }

        /// <summary>
        /// The handlers are attached on each load.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            AttachHandlers();
        }

        private void OnPartTemperatureTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsEditing = true;
        }

        private void OnPartTemperatureTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsEditing = false;
        }

        private void OnPartTemperatureTextBoxMouseEnter(object sender, MouseEventArgs e)
        {
            IsEditing = true;
        }

        private void OnPartTemperatureTextBoxMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving with the mouse keeps IsEditing true while the text box still holds keyboard
            // focus. Losing focus clears it through the LostKeyboardFocus handler.
            if (
                !partTemperatureTextBox.IsKeyboardFocusWithin)
            {
                IsEditing = false;
            }
        }

        /// <summary>
        /// The handlers are detached on each unload.
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            DettachHandlers();
        }
    }
}
