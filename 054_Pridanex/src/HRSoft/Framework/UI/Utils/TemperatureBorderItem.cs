using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;

namespace Pridanex.HRSoft.Framework.UI.Utils
{
    /// <summary>
    /// Border and value area of one temperature point. The four template parts are optional. Text
    /// box handlers are attached only when all four are found, and only the two bottom boxes are
    /// wired.
    /// </summary>
    [Description("The TemperatureBorderItem represents the border and value area of a temperature point")]
    [TemplatePart(Name = "PART_TimeDurationTopTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_GainTextTopBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_TimeDurationBottomTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_GainBottomTextBox", Type = typeof(TextBox))]
    public class TemperatureBorderItem : Controls.TemperatureChart.TemperatureItemBase
    {
        #region Constants and Fields

        private const string PropertyCategory = "Customer TemperatureBorderItem Properties";

        /// <summary>
        /// The dependency property holds a double, but the CLR Gain property is int. Reading
        /// truncates toward zero, so a bound value of 2.7 reads back as 2.
        /// </summary>
        public static readonly DependencyProperty GainProperty = DependencyProperty.Register("Gain", typeof(double), typeof(TemperatureBorderItem), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty GainUnitProperty = DependencyProperty.Register("GainUnit", typeof(string), typeof(TemperatureBorderItem), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty GraphSelectionProperty = DependencyProperty.Register("GraphSelection", typeof(TemperatureGraphSelection), typeof(TemperatureBorderItem), new FrameworkPropertyMetadata(TemperatureGraphSelection.SolderGraph));
        
        public static readonly DependencyProperty IsPlaceHolderProperty = DependencyProperty.Register("IsPlaceHolder", typeof(bool), typeof(TemperatureBorderItem), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty PreviousPointProperty = DependencyProperty.Register("PreviousPoint", typeof(TemperatureBorderItem), typeof(TemperatureBorderItem), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TimeDurationProperty = DependencyProperty.Register("TimeDuration", typeof(int), typeof(TemperatureBorderItem), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty TimeDurationUnitProperty = DependencyProperty.Register("TimeDurationUnit", typeof(string), typeof(TemperatureBorderItem), new FrameworkPropertyMetadata(string.Empty));
        
        /// <summary>
        ///     Bottom Gain TextBox Template Part
        /// </summary>
        private TextBox partGainBottomBox;

        /// <summary>
        ///     Top Gain TextBox Template Part
        /// </summary>
        private TextBox partGainTopTextBox;

        /// <summary>
        ///     Bottom TimeDuration TextBox Template Part
        /// </summary>
        private TextBox partTimeDurationBottomTextBox;

        /// <summary>
        ///     Top TimeDuration TextBox Template Part
        /// </summary>
        private TextBox partTimeDurationTopTextBox;

        #endregion

        #region Constructors and Destructors

        static TemperatureBorderItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TemperatureBorderItem), new FrameworkPropertyMetadata(typeof(TemperatureBorderItem)));
        }

        /// <summary>
        ///     The temperature border item constructor.
        /// </summary>
        public TemperatureBorderItem()
        {
            // Both handlers stay subscribed, so the text box events are attached on every load
            // and detached on every unload.
            Loaded += OnLoad;
            Unloaded += OnUnload;
        }

        #endregion

        #region Public Properties
        [Description("Gets or sets the gain.")]
        [Category(PropertyCategory)]
        public int Gain
        {
            get { return (int) (double) GetValue(GainProperty); }
            set { SetValue(GainProperty, (double) value); }
        }
        [Description("Gets or sets the gain unit.")]
        [Category(PropertyCategory)]
        public string GainUnit
        {
            get { return (string) GetValue(GainUnitProperty); }
            set { SetValue(GainUnitProperty, value); }
        }
        [Description("Gets or sets the Placeholder Flag.")]
        [Category(PropertyCategory)]
        public bool IsPlaceHolder
        {
            get { return (bool) GetValue(IsPlaceHolderProperty); }
            set { SetValue(IsPlaceHolderProperty, value); }
        }

        [Description("Gets or sets the the Previous Point to caculte the width of the last border.")]
        [Category(PropertyCategory)]
        public TemperatureBorderItem PreviousPoint
        {
            get { return (TemperatureBorderItem) GetValue(PreviousPointProperty); }
            set { SetValue(PreviousPointProperty, value); }
        }
        [Description("Gets or sets the temperature.")]
        [Category(PropertyCategory)]
        public int TimeDuration
        {
            get { return (int) GetValue(TimeDurationProperty); }
            set { SetValue(TimeDurationProperty, value); }
        }
        [Description("Gets or sets the time duration unit.")]
        [Category(PropertyCategory)]
        public string TimeDurationUnit
        {
            get { return (string) GetValue(TimeDurationUnitProperty); }
            set { SetValue(TimeDurationUnitProperty, value); }
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// OnApplyTemplate() is called when the Template is loaded, after
        /// the Template has been applied.  Here we read the Template parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing part, or one of another type, ends up as null through the "as" cast.
            // ArePartsAvailable checks for that before any part is used.
            partTimeDurationTopTextBox = GetTemplateChild("PART_TimeDurationTopTextBox") as TextBox;
            partGainTopTextBox = GetTemplateChild("PART_GainTextTopBox") as TextBox;
            partTimeDurationBottomTextBox = GetTemplateChild("PART_TimeDurationBottomTextBox") as TextBox;
            partGainBottomBox = GetTemplateChild("PART_GainBottomTextBox") as TextBox;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Check if all parts are available
        /// </summary>
        /// <returns>True, if all Parts are available</returns>
        private bool ArePartsAvailable()
        {
            // All four parts must exist, although AttachHandlers and DettachHandlers touch only
            // the two bottom boxes.
            return partTimeDurationTopTextBox != null && 
                   partGainTopTextBox != null && 
                   partTimeDurationBottomTextBox != null && 
                   partGainBottomBox != null;
        }

        /// <summary>
        /// Attaches to the text box events.
        /// </summary>
        private void AttachHandlers()
        {
            if (!ArePartsAvailable())
            {
                return;
            }
            // Only the bottom duration and gain boxes drive IsEditing. The top boxes are never
            // observed here.
            this.partTimeDurationBottomTextBox.MouseEnter += OnTextBoxMouseEnter;
            this.partTimeDurationBottomTextBox.MouseLeave += OnTextBoxMouseLeave;
            this.partTimeDurationBottomTextBox.GotKeyboardFocus += OnTexBoxGoKeyboardFocus;
            this.partTimeDurationBottomTextBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocus;
            this.partGainBottomBox.MouseEnter += OnTextBoxMouseEnter;
            this.partGainBottomBox.MouseLeave += OnTextBoxMouseLeave;
            this.partGainBottomBox.GotKeyboardFocus += OnTexBoxGoKeyboardFocus;
            this.partGainBottomBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocus;
        }

        /// <summary>
        /// Detaches from the text box events.
        /// </summary>
        private void DettachHandlers()
        {
            if (!ArePartsAvailable())
            {
                return;
            }
            this.partTimeDurationBottomTextBox.MouseEnter -= OnTextBoxMouseEnter;
            this.partTimeDurationBottomTextBox.MouseLeave -= OnTextBoxMouseLeave;
            this.partTimeDurationBottomTextBox.GotKeyboardFocus -= OnTexBoxGoKeyboardFocus;
            this.partTimeDurationBottomTextBox.LostKeyboardFocus -= OnTextBoxLostKeyboardFocus;
            this.partGainBottomBox.MouseEnter -= OnTextBoxMouseEnter;
            this.partGainBottomBox.MouseLeave -= OnTextBoxMouseLeave;
            this.partGainBottomBox.GotKeyboardFocus -= OnTexBoxGoKeyboardFocus;
            this.partGainBottomBox.LostKeyboardFocus -= OnTextBoxLostKeyboardFocus;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps a repeated Loaded from subscribing the text box
            // events twice.
            DettachHandlers();
            AttachHandlers();
        }

        /// <summary>
        /// Called when the boxes get keyboard focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyboardFocusChangedEventArgs" /> instance containing the event data.</param>
        private void OnTexBoxGoKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus and mouse-over both count as editing. IsEditing is declared on the base class.
            this.IsEditing = true;
        }

        /// <summary>
        /// Called when users lost keyboard focus on boxes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyboardFocusChangedEventArgs" /> instance containing the event data.</param>
        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.IsEditing = false;
        }

        /// <summary>
        /// Called when mouse enters boxes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void OnTextBoxMouseEnter(object sender, MouseEventArgs e)
        {
            this.IsEditing = true;
        }

        /// <summary>
        /// Called when mouse leaves boxes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void OnTextBoxMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving with the mouse must not end an edit that still has the keyboard. IsEditing
            // stays set while either bottom box holds focus, and the later focus loss clears it.
            if (!this.partTimeDurationBottomTextBox.IsKeyboardFocusWithin &&
                !partGainBottomBox.IsKeyboardFocusWithin)
            {
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Called when the item is unloaded.
        /// The only purpose is to detach from events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            DettachHandlers();
        }

        #endregion
    }
}
