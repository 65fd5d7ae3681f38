namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.TemperatureChart
{
    using Pridanex.HRSoft.Framework.UI.Utils.Enums;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The TemperaturItem is a base class for all items for the temperature chart
    /// </summary>
    public class TemperatureItemBase : Control
    {
        #region Fields

        /// <summary>
        /// Shared by the Category attributes below. The registration names are string literals and
        /// must stay equal to the property names for XAML and bindings to resolve.
        /// </summary>
        private const string PropertyCategory = "Customer TemperatureItemBase Properties";

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the GraphSelection 
        /// </summary>
        public static readonly DependencyProperty GraphSelectionProperty = DependencyProperty.Register(
            "GraphSelection",
            typeof(TemperatureGraphSelection),
            typeof(TemperatureItemBase),
            new FrameworkPropertyMetadata(TemperatureGraphSelection.SolderGraph));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the IsEditing 
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
            "IsEditing",
            typeof(bool),
            typeof(TemperatureItemBase),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the IsSolderPointItem 
        /// </summary>
        public static readonly DependencyProperty IsSolderPointItemProperty = DependencyProperty.Register(
            "IsSolderPointItem",
            typeof(bool),
            typeof(TemperatureItemBase),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the ShowEver 
        /// </summary>
        public static readonly DependencyProperty ShowEverProperty = DependencyProperty.Register(
            "ShowEver",
            typeof(bool),
            typeof(TemperatureItemBase),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the Time 
        /// </summary>
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            "Time",
            typeof(int),
            typeof(TemperatureItemBase),
            new FrameworkPropertyMetadata(0));

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the graph selection.
        /// </summary>
        [Description("Gets or sets the graph selection.")]
        [Category(PropertyCategory)]
        public TemperatureGraphSelection GraphSelection
        {
            get
            {
                // Defaults to SolderGraph when nothing sets it.
                return (TemperatureGraphSelection)GetValue(GraphSelectionProperty);
            }

            set
            {
                SetValue(GraphSelectionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsEditingProperty.
        /// </summary>
        [Description("Gets or sets the IsEditingProperty.")]
        [Category(PropertyCategory)]
        public bool IsEditing
        {
            get
            {
                // Defaults to false. On a TemperaturePointItem it is rewritten by dragging and by
                // text box hover and focus, so a value set from outside can be overwritten.
                return (bool)GetValue(IsEditingProperty);
            }

            set
            {
                SetValue(IsEditingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets is solder point item.
        /// </summary>
        [Description("Gets or sets is solder point item.")]
        [Category(PropertyCategory)]
        public bool IsSolderPointItem
        {
            get
            {
                // Defaults to false. This class only stores the flag; nothing here reads it.
                return (bool)GetValue(IsSolderPointItemProperty);
            }

            set
            {
                SetValue(IsSolderPointItemProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets show ever.
        /// </summary>
        [Description("Gets or sets show ever.")]
        [Category(PropertyCategory)]
        public bool ShowEver
        {
            get
            {
                // Defaults to false. This class only stores the flag; nothing here reads it.
                return (bool)GetValue(ShowEverProperty);
            }

            set
            {
                SetValue(ShowEverProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        [Description("Gets or sets the time.")]
        [Category(PropertyCategory)]
        public int Time
        {
            get
            {
                // A plain int defaulting to 0. No coercion or validation, so negative or any other
                // values pass through unchanged.
                return (int)GetValue(TimeProperty);
            }

            set
            {
                SetValue(TimeProperty, value);
            }
        }

        #endregion
    }
}
