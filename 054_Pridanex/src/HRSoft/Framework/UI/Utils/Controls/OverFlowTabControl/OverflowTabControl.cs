namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.OverFlowTabControl {
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// ObverflowTabControl control with a overflow ability
    /// </summary>
    [Description("a TabControl with a overflow functionality")]
    [TemplatePart(Name = "PART_OverflowComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_HeaderPanel", Type = typeof(UniformGrid))]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Ok, because it is an DependencyPropertyKey")]
    public class OverflowTabControl : TabControl {

        /// <summary>
        /// Private constant of the property category.
        /// </summary>
        private const string PropertyCategory = "Pridanex";

        /// <summary>
        /// Represents the normal tab item number dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalTabItemNumberProperty;

        /// <summary>
        /// Represents the key of the tab overflow dependency property.
        /// </summary>
        internal static DependencyPropertyKey OverflowItemSourcePropertyKey;

        /// <summary>
        /// Represents the tab overflow dependency property.
        /// </summary>
        public static readonly DependencyProperty OverflowItemSourceProperty;

        /// <summary>
        /// Represents the overflow state dependency property.
        /// </summary>
        public static readonly DependencyProperty OverflowSateProperty;

        /// <summary>
        /// Storage for the private member.
        /// </summary>
        private UniformGrid headerPanel;

        /// <summary>
        /// Storage for the private member.
        /// </summary>
        private ComboBox overflowComboBox;

        /// <summary>
        /// Initializes static members of the <see cref="OverflowTabControl" /> class.
        /// </summary>
        static OverflowTabControl() {
            NormalTabItemNumberProperty = DependencyProperty.Register(
                "NormalTabItemNumber",
                typeof(int),
                typeof(OverflowTabControl),
                new PropertyMetadata(0)
                );

            // This is a read-only registration, so only code holding the internal key can set the
            // value; everyone else can only read or bind to it.
            OverflowItemSourcePropertyKey = DependencyProperty.RegisterReadOnly(
                "OverflowItemSource",
                typeof(ObservableCollection<object>),
                typeof(OverflowTabControl),
                new FrameworkPropertyMetadata(null)
                );

            // The public identifier is taken from the key so that GetValue and bindings can reach
            // the read-only value.
            OverflowItemSourceProperty = OverflowItemSourcePropertyKey.DependencyProperty;

            // The name is spelled OverflowSate in the registration. XAML and bindings must use
            // that exact spelling. The default is Normal.
            OverflowSateProperty = DependencyProperty.Register(
                "OverflowSate",
                typeof(OverflowState),
                typeof(OverflowTabControl),
                new FrameworkPropertyMetadata(OverflowState.Normal)
                );

            DefaultStyleKeyProperty.OverrideMetadata(typeof(OverflowTabControl), new FrameworkPropertyMetadata(typeof(OverflowTabControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OverflowTabControl"/> class.
        /// </summary>
        public OverflowTabControl() {
            // This is set as a local value, which ranks above style setters. A style cannot change
            // it; only XAML on the element or code can. With 2, tabs at index 2 and above
            // overflow.
            NormalTabItemNumber = 2;

            // Each instance gets its own collection. A collection given as a metadata default
            // would be shared by every instance.
            OverflowItemSource = new ObservableCollection<object>();

            // Subscribe to events
            ItemContainerGenerator.StatusChanged += new EventHandler(this.OnItemContainerGeneratorStatusChanged);
            // Keeps the overflow combo box and the tab selection in step.
            SelectionChanged += new SelectionChangedEventHandler(this.OnTabControlSelectionChanged);
        }

        /// <summary>
        /// Gets or sets the normal tab item number.
        /// </summary>
        public int NormalTabItemNumber {
            get {
                return (int)GetValue(NormalTabItemNumberProperty);
            }

            set {
                SetValue(NormalTabItemNumberProperty, value);
            }
        }

        /// <summary>
        /// Gets or the items collection for the overflow
        /// </summary>
        [Description("Gets or the items collection for the overflow")]
        [Category(PropertyCategory)]
        public ObservableCollection<object> OverflowItemSource {
            get {
                return (ObservableCollection<object>)GetValue(OverflowItemSourceProperty);
            }

            internal set {
                SetValue(OverflowItemSourcePropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the overflow state.
        /// </summary>
        [Description("Gets or sets a.")]
        [Category(PropertyCategory)]
        public OverflowState OverflowSate {
            get {
                return (OverflowState)GetValue(OverflowSateProperty);
            }

            set {
                SetValue(OverflowSateProperty, value);
            }
        }

        /// <summary>
        /// Applies the template and gets the template parts.
        /// </summary>
        public override void OnApplyTemplate(){
            // The base call runs first so the template is in place before its parts are looked up.
            base.OnApplyTemplate();

            // Get the combo box
            overflowComboBox = GetTemplateChild("PART_OverflowComboBox") as ComboBox;

            // The as-casts give null when a part is missing or has another type.
            headerPanel = GetTemplateChild("PART_HeaderPanel") as UniformGrid;

            overflowComboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnComboBoxSectionChanged);
        }

        /// <summary>
        /// Gets called when the combobox selection has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="SelectionChangedEventArgs">SelectionChangedEventArgs</see> that contains the event data.</param>
        private void OnComboBoxSectionChanged(object sender, SelectionChangedEventArgs e) {
            // A null selection happens when OnTabControlSelectionChanged clears the combo box.
            // Returning here stops that clearing from resetting the selected tab.
            if (overflowComboBox.SelectedItem == null) {
                return;
            }

            // This raises the tab control's SelectionChanged. Its handler then finds both
            // selections equal and sets the state to Selected.
            SelectedItem = overflowComboBox.SelectedItem;
        }

        /// <summary>
        /// Called when the <see cref="ItemContainerGenerator"/> status has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="System.EventArgs">EventArgs</see> that contains the event data.</param>
        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e) {
            // Header panel children are read by item index below. They only exist once containers
            // are generated, one per item in item order.
            if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) {
                return;
            }

            // This is the same test as Items.Count > NormalTabItemNumber. For example, with 2 and
            // five items, the items at indexes 2, 3 and 4 go to the overflow list.
            OverflowItemSource.Clear();
            if (Items.Count >= NormalTabItemNumber + 1) {
                for (var i = NormalTabItemNumber; i < Items.Count; i++) {
                    OverflowItemSource.Add(Items[i]);
                }
            }

            // Headers from index NormalTabItemNumber onward are hidden. Hidden, unlike Collapsed,
            // keeps their cells in the uniform grid.
            foreach (var item in Items.Cast<object>().Where(item => Items.IndexOf(item) > NormalTabItemNumber-1)) {
                headerPanel.Children[Items.IndexOf(item)].Visibility = Visibility.Hidden;

                SetValue(OverflowSateProperty, OverflowState.SelectOverflow);
            }
        }

        /// <summary>
        /// Called when the selection has changed in the tab control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="System.EventArgs">EventArgs</see> that contains the event data.</param>
        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Selection can change before the template is applied. Until then there is no combo
            // box to sync.
            if (overflowComboBox == null) {
                return;
            }

            // A visible tab was picked, so the combo box is cleared. This lets the same overflow
            // item be picked again later, since reselecting the current item raises no
            // SelectionChanged.
            if (SelectedItem != overflowComboBox.SelectedItem) {
                OverflowSate = OverflowState.SelectOverflow;

                overflowComboBox.SelectedItem = null;

                return;
            }

            // The selected tab is the one shown in the combo box, meaning it came from the
            // overflow list.
            OverflowSate = OverflowState.Selected;
        }
    }
}
