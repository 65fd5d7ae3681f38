using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;

namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    /// <summary>
    /// The class for ComboBox attached Properties.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Ok, because it is an DependencyPropertyKey")]
    public static class APComboBox
    {
        /// <summary>
        /// A constant for PropertyCategory.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer ComboBox Properties";

        /// <summary>
        /// The DependencyProperty for EditableTextBoxStyle.
        /// </summary>
        public static readonly DependencyProperty EditableTextBoxStyleProperty =
            DependencyProperty.RegisterAttached(
                "EditableTextBoxStyle",
                typeof(Style),
                typeof(APComboBox),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for SelectedItemDataTemplate.
        /// </summary>
        public static readonly DependencyProperty SelectedItemDataTemplateProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItemDataTemplate",
                typeof(DataTemplate),
                typeof(APComboBox),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for ShowClearCommand.
        /// </summary>
        public static readonly DependencyProperty ShowClearCommandProperty =
            DependencyProperty.RegisterAttached(
            "ShowClearCommand",
            typeof(bool),
            typeof(APComboBox),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The command for clear ComboBox.
        /// </summary>
        public static DelegateCommand<DependencyObject> ClearComboBoxCommand = new DelegateCommand<DependencyObject>(ExecuteClearComboBoxCommand);

        /// <summary>
        /// Gets the EditableTextBoxStyle.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the EditableTextBoxStyle.")]
        public static Style GetEditableTextBoxStyle(UIElement element)
        {
            // Null until set. There is no change callback, so the style is only stored.
            return (Style)element.GetValue(EditableTextBoxStyleProperty);
        }

        /// <summary>
        /// Gets the SelectedItemDataTemplate.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the SelectedItemDataTemplate.")]
        public static DataTemplate GetSelectedItemDataTemplate(UIElement element)
        {
            // Null until set and only stored. This class applies no template.
            return (DataTemplate)element.GetValue(SelectedItemDataTemplateProperty);
        }

        /// <summary>
        /// Gets the ShowClearCommand.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the ShowClearCommand.")]
        public static bool GetShowClearCommand(UIElement element)
        {
            // Defaults to false. Nothing here links this value to ClearComboBoxCommand, which runs
            // whatever the value is.
            return (bool)element.GetValue(ShowClearCommandProperty);
        }

        /// <summary>
        /// Sets the EditableTextBoxStyle.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the EditableTextBoxStyle.")]
        public static void SetEditableTextBoxStyle(UIElement element, Style value)
        {
            // Any UIElement accepts these values. The element type is not checked.
            element.SetValue(EditableTextBoxStyleProperty, value);
        }

        /// <summary>
        /// Sets the SelectedItemDataTemplate.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the SelectedItemDataTemplate.")]
        public static void SetSelectedItemDataTemplate(UIElement element, DataTemplate value)
        {
            element.SetValue(SelectedItemDataTemplateProperty, value);
        }

        /// <summary>
        /// Sets the ShowClearCommand.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the ShowClearCommand.")]
        public static void SetShowClearCommand(UIElement element, bool value)
        {
            element.SetValue(ShowClearCommandProperty, value);
        }

        /// <summary>
        /// Executes the clear comboBox command.
        /// </summary>
        /// <param name="obj">The obj.</param>
        private static void ExecuteClearComboBoxCommand(DependencyObject obj)
        {
            // The command parameter must be the ComboBox itself. Null or any other object makes
            // the command do nothing. The command has no can-execute delegate, so it always
            // reports that it can run.
            var comboBox = obj as ComboBox;
            if (comboBox == null)
            {
                return;
            }

            // An index of -1 means no selection, so SelectedItem becomes null. The items
            // themselves are left in place.
            comboBox.SelectedIndex = -1;
        }
    }
}
