/*
 * A WPF templated control that holds a heater setup as dependency properties: three heater values,
 * fan rotation, hot air, infrared, two slider values, two flags and two labels. It also offers two
 * routed commands that step four of those values by one. Template elements raise
 * IncreaseValueCommand or DecreaseValueCommand with a string parameter naming the target. The
 * command bindings added in the constructor send these to the static Executed handlers, which cast
 * the sender back to the control and change the matching property. The CanExecute handlers keep
 * those four values between 0 and 100 and disable the command for any other parameter.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.HeaterConfigurationControl
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    public class HeaterConfigurationControl : Control
    {
        #region Fields

        /// <summary>
        /// Shared by every Category attribute below, so the designer's property grid lists all
        /// these properties under one group.
        /// </summary>
        private const string PropertyCategory = "Customer HeaterConfigurationControl Properties";

        /// <summary>
        /// Defaults to an empty string, not null, so a template bound to it gets text even when
        /// nothing is set.
        /// </summary>
        public static readonly DependencyProperty BottomLabelProperty = DependencyProperty.Register("BottomLabel", typeof(string), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// The command parameter must be one of "FanRotation", "Value1", "Value2" or "Value3" to do
        /// anything; the handlers below compare its ToString() against these names.
        /// </summary>
        public static readonly RoutedCommand DecreaseValueCommand = new RoutedCommand("DecreaseValueCommand", typeof(HeaterConfigurationControl));

        /// <summary>
        /// One of the four values the commands step. The metadata has no coercion or validation, so
        /// a direct set or binding can store any int, including values outside 0 to 100.
        /// </summary>
        public static readonly DependencyProperty FanRotationProperty = DependencyProperty.Register("FanRotation", typeof(int), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(0));
        public static readonly DependencyProperty Heater1ValueProperty = DependencyProperty.Register("Heater1Value", typeof(int), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(0));
        public static readonly DependencyProperty Heater2ValueProperty = DependencyProperty.Register("Heater2Value", typeof(int), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty Heater3ValueProperty = DependencyProperty.Register("Heater3Value", typeof(int), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Neither command changes this value or the vertical slider value, and this class applies
        /// no range to them.
        /// </summary>
        public static readonly DependencyProperty HorizontalSliderValueProperty = DependencyProperty.Register("HorizontalSliderValue", typeof(int), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Stored and exposed only; no handler in this class reads or changes it.
        /// </summary>
        public static readonly DependencyProperty HotAirValueProperty = DependencyProperty.Register("HotAirValue", typeof(int), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(0));

        public static readonly RoutedCommand IncreaseValueCommand = new RoutedCommand("IncreaseValueCommand", typeof(HeaterConfigurationControl));

        public static readonly DependencyProperty InfraredRadiationValueProperty = DependencyProperty.Register("InfraredRadiationValue", typeof(int), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Stored only; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsCoolingProperty = DependencyProperty.Register("IsCooling", typeof(bool), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The CanExecute handlers here do not read this flag, so it does not by itself disable the
        /// increase and decrease commands.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty TopLabelProperty = DependencyProperty.Register("TopLabel", typeof(string), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty VerticalSliderValueProperty = DependencyProperty.Register("VerticalSliderValue", typeof(int), typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(0));

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed by this type rather
        /// than by Control. Without a matching style the control gets no template and shows
        /// nothing.
        /// </summary>
        static HeaterConfigurationControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaterConfigurationControl), new FrameworkPropertyMetadata(typeof(HeaterConfigurationControl)));
        }

        public HeaterConfigurationControl()
        {
            // A binding per instance lets each instance handle these commands when they bubble up
            // from elements in its template, checking its own values.
            CommandBindings.Add(new CommandBinding(IncreaseValueCommand, OnIncreaseValueCommand, CanExcuteIncreaseValueCommand));
            CommandBindings.Add(new CommandBinding(DecreaseValueCommand, OnDecreaseValueCommand, CanExcuteDecreaseValueCommand));
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// These CLR wrappers only call GetValue and SetValue. XAML and bindings write the
        /// dependency property directly, so logic added to a setter would not run for them.
        /// </summary>
        [Description("Gets or sets the bottom label.")]
        [Category(PropertyCategory)]
        public string BottomLabel
        {
            get
            {
                return (string)GetValue(BottomLabelProperty);
            }

            set
            {
                SetValue(BottomLabelProperty, value);
            }
        }

        [Description("Gets or sets the fan rotation.")]
        [Category(PropertyCategory)]
        public int FanRotation
        {
            get
            {
                return (int)GetValue(FanRotationProperty);
            }

            set
            {
                SetValue(FanRotationProperty, value);
            }
        }

        [Description("Gets or sets the value of heater 1.")]
        [Category(PropertyCategory)]
        public int Heater1Value
        {
            get
            {
                return (int)GetValue(Heater1ValueProperty);
            }

            set
            {
                SetValue(Heater1ValueProperty, value);
            }
        }

        [Description("Gets or sets the value of heater 2.")]
        [Category(PropertyCategory)]
        public int Heater2Value
        {
            get
            {
                return (int)GetValue(Heater2ValueProperty);
            }

            set
            {
                SetValue(Heater2ValueProperty, value);
            }
        }

        [Description("Gets or sets the value of heater 3.")]
        [Category(PropertyCategory)]
        public int Heater3Value
        {
            get
            {
                return (int)GetValue(Heater3ValueProperty);
            }

            set
            {
                SetValue(Heater3ValueProperty, value);
            }
        }

        [Description("Gets or sets the horizontal slider value.")]
        [Category(PropertyCategory)]
        public int HorizontalSliderValue
        {
            get
            {
                return (int)GetValue(HorizontalSliderValueProperty);
            }

            set
            {
                SetValue(HorizontalSliderValueProperty, value);
            }
        }

        [Description("Gets or sets the hot air value.")]
        [Category(PropertyCategory)]
        public int HotAirValue
        {
            get
            {
                return (int)GetValue(HotAirValueProperty);
            }

            set
            {
                SetValue(HotAirValueProperty, value);
            }
        }

        [Description("Gets or sets the infrared radiation value.")]
        [Category(PropertyCategory)]
        public int InfraredRadiationValue
        {
            get
            {
                return (int)GetValue(InfraredRadiationValueProperty);
            }

            set
            {
                SetValue(InfraredRadiationValueProperty, value);
            }
        }

        [Description("Gets or sets IsCooling Property.")]
        [Category(PropertyCategory)]
        public bool IsCooling
        {
            get
            {
                return (bool)GetValue(IsCoolingProperty);
            }

            set
            {
                SetValue(IsCoolingProperty, value);
            }
        }

        [Description("Gets or sets IsReadOnly Property.")]
        [Category(PropertyCategory)]
        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }

            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        [Description("Gets or sets the top label.")]
        [Category(PropertyCategory)]
        public string TopLabel
        {
            get
            {
                return (string)GetValue(TopLabelProperty);
            }

            set
            {
                SetValue(TopLabelProperty, value);
            }
        }

        [Description("Gets or sets the vertical slider value.")]
        [Category(PropertyCategory)]
        public int VerticalSliderValue
        {
            get
            {
                return (int)GetValue(VerticalSliderValueProperty);
            }

            set
            {
                SetValue(VerticalSliderValueProperty, value);
            }
        }

        #endregion Properties

        /// <summary>
        /// Static, so it must recover the instance from sender, which is the element whose
        /// CommandBinding handled the event, here the control itself. The parameter must be
        /// non-null because its ToString() chooses the property. This handler does not check the
        /// lower bound; CanExcuteDecreaseValueCommand disables the command once the value reaches
        /// 0. For example, "Value2" with Heater2Value at 5 sets it to 4.
        /// </summary>
        private static void OnDecreaseValueCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var heaterConfigControl = sender as HeaterConfigurationControl;

            if (heaterConfigControl == null)
            {
                return;
            }

            // An unmatched parameter falls through with no change. The CanExecute handler has
            // already reported false for it, so command sources bound this way stay disabled.
            switch (e.Parameter.ToString())
            {
                case "FanRotation":
                    heaterConfigControl.FanRotation--;
                    break;

                case "Value1":
                    heaterConfigControl.Heater1Value--;
                    break;

                case "Value2":
                    heaterConfigControl.Heater2Value--;
                    break;

                case "Value3":
                    heaterConfigControl.Heater3Value--;
                    break;
            }
        }

        /// <summary>
        /// Mirrors OnDecreaseValueCommand but adds one. For example, "Value1" with Heater1Value at
        /// 99 sets it to 100, after which CanExcuteIncreaseValueCommand reports false for that
        /// parameter.
        /// </summary>
        private static void OnIncreaseValueCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var heaterConfigControl = sender as HeaterConfigurationControl;

            if (heaterConfigControl == null)
            {
                return;
            }

            // This handler does not check the upper bound of 100; it relies on the CanExecute
            // check.
            switch (e.Parameter.ToString())
            {
                case "FanRotation":
                    heaterConfigControl.FanRotation++;
                    break;

                case "Value1":
                    heaterConfigControl.Heater1Value++;
                    break;

                case "Value2":
                    heaterConfigControl.Heater2Value++;
                    break;

                case "Value3":
                    heaterConfigControl.Heater3Value++;
                    break;
            }
        }

        /// <summary>
        /// An instance method bound to this control's own CommandBinding, so it tests that
        /// instance's values. Each value may decrease only while strictly above 0: FanRotation 1
        /// gives true, and 0 gives false. A null parameter cannot be handled here because
        /// ToString() is called on it.
        /// </summary>
        private void CanExcuteDecreaseValueCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            switch (e.Parameter.ToString())
            {
                case "FanRotation":
                    e.CanExecute = FanRotation > 0;
                    break;

                case "Value1":
                    e.CanExecute = Heater1Value > 0;
                    break;

                case "Value2":
                    e.CanExecute = Heater2Value > 0;
                    break;

                case "Value3":
                    e.CanExecute = Heater3Value > 0;
                    break;

                // Any parameter not listed, including the names of properties the commands never
                // change, leaves the command disabled.
                default:
                    e.CanExecute = false;
                    break;
            }
        }

        /// <summary>
        /// Each value may increase only while strictly below 100. A value of 99 enables the command
        /// and 100 disables it, so steps of one stop at exactly 100. Values already set above 100
        /// by other means also report false.
        /// </summary>
        private void CanExcuteIncreaseValueCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            switch (e.Parameter.ToString())
            {
                case "FanRotation":
                    e.CanExecute = FanRotation < 100;
                    break;

                case "Value1":
                    e.CanExecute = Heater1Value < 100;
                    break;

                case "Value2":
                    e.CanExecute = Heater2Value < 100;
                    break;

                case "Value3":
                    e.CanExecute = Heater3Value < 100;
                    break;

                // Unknown parameters get false here as well, keeping increase and decrease
                // consistent for the same parameter.
                default:
                    e.CanExecute = false;
                    break;
            }
        }
    }
}
