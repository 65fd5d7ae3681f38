/*
 * Declares WPF attached properties for a window's element tree. There are three flags for close,
 * maximize/restore and minimize, three Prism command slots for those actions, header and footer
 * content with their templates, a custom window style and a size-to-content mode. Each property is
 * a DependencyProperty registered on this static class, with a pair of static Get/Set accessors,
 * so each value lives on the target element and is read back through the WPF property system. Only
 * SizeToContent reacts to changes. When it is set on a Window, its callback copies the mode onto
 * the window. For any mode other than Manual, it then queues a pass that sizes the window from its
 * first visual child.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Microsoft.Practices.Prism.Commands;

namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    /// <Summary>
    /// Class of Additional Property used for CustomWindow
    /// </Summary>

    public static class APWindow
    {
        /// <summary>
        /// The constant is the category name shared by every accessor's Category attribute, so
        /// designers list all of them under one heading; the attribute only silences the StyleCop
        /// ordering rule for this field.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer APWindow Properties";

        #region CanClose

        /// <summary>
        /// The default is true, so an element where CanClose was never set reports true; no change
        /// callback is registered, so setting it only stores the flag.
        /// </summary>
        public static readonly DependencyProperty CanCloseProperty = DependencyProperty.RegisterAttached(
            "CanClose",
            typeof(bool),
            typeof(APWindow),
            new FrameworkPropertyMetadata(true));

        [System.ComponentModel.Description("Gets the CanClose.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static bool GetCanClose(UIElement element)
        {
            // The unboxing cast cannot fail, because the property system rejects SetValue calls
            // whose value is not a bool; a null element throws before any lookup happens.
            return (bool)element.GetValue(CanCloseProperty);
        }

        [System.ComponentModel.Description("Sets the CanClose.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetCanClose(UIElement element, bool value)
        {
            element.SetValue(CanCloseProperty, value);
        }

        #endregion

        #region CanMaximizeRestore

        /// <summary>
        /// This follows the same pattern as CanClose: a bool defaulting to true with no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty CanMaximizeRestoreProperty = DependencyProperty.RegisterAttached(
            "CanMaximizeRestore",
            typeof(bool),
            typeof(APWindow),
            new FrameworkPropertyMetadata(true));

        [System.ComponentModel.Description("Gets the CanMaximizeRestore.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static bool GetCanMaximizeRestore(UIElement element)
        {
            // Reports true for any element where the flag was never set, because of the registered
            // default.
            return (bool)element.GetValue(CanMaximizeRestoreProperty);
        }

        [System.ComponentModel.Description("Sets the CanMaximizeRestore.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetCanMaximizeRestore(UIElement element, bool value)
        {
            element.SetValue(CanMaximizeRestoreProperty, value);
        }

        #endregion

        #region CanMinimize

        /// <summary>
        /// This also defaults to true; the three flags are independent, and nothing here keeps them
        /// consistent with one another or with the command slots.
        /// </summary>
        public static readonly DependencyProperty CanMinimizeProperty = DependencyProperty.RegisterAttached(
            "CanMinimize",
            typeof(bool),
            typeof(APWindow),
            new FrameworkPropertyMetadata(true));

        [System.ComponentModel.Description("Gets the CanMinimize.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static bool GetCanMinimize(UIElement element)
        {
            return (bool)element.GetValue(CanMinimizeProperty);
        }

        [System.ComponentModel.Description("Sets the CanMinimize.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetCanMinimize(UIElement element, bool value)
        {
            element.SetValue(CanMinimizeProperty, value);
        }

        #endregion

        #region CloseWindowCommand

        /// <summary>
        /// The slot is typed DelegateCommandBase, so any Prism delegate command can be stored; the
        /// default is null, meaning no command until one is set.
        /// </summary>
        public static readonly DependencyProperty CloseWindowCommandProperty =
         DependencyProperty.RegisterAttached(
             "CloseWindowCommand",
             typeof(DelegateCommandBase),
             typeof(APWindow),
             new FrameworkPropertyMetadata(null));

        [System.ComponentModel.Description("Gets the CloseWindowCommand.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static DelegateCommandBase GetCloseWindowCommand(UIElement element)
        {
            // Returns null for an element that never received a command, so a caller that invokes
            // the result has to handle that case.
            return (DelegateCommandBase)element.GetValue(CloseWindowCommandProperty);
        }

        [System.ComponentModel.Description("Sets the CloseWindowCommand.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetCloseWindowCommand(UIElement element, DelegateCommandBase value)
        {
            element.SetValue(CloseWindowCommandProperty, value);
        }

        #endregion

        #region Footer

        /// <summary>
        /// Footer accepts any object, and FooterTemplate holds a separate DataTemplate; the two are
        /// stored independently with null defaults, and nothing in this class pairs them.
        /// </summary>
        public static readonly DependencyProperty FooterProperty = DependencyProperty.RegisterAttached(
            "Footer",
            typeof(object),
            typeof(APWindow),
            new FrameworkPropertyMetadata(null));

        [System.ComponentModel.Description("Gets the Footer.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static object GetFooter(UIElement element)
        {
            return element.GetValue(FooterProperty);
        }

        [System.ComponentModel.Description("Sets the Footer.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetFooter(UIElement element, object value)
        {
            element.SetValue(FooterProperty, value);
        }

        #endregion

        #region FooterTemplate

        /// <summary>
        /// A null default means no template is supplied unless one is set explicitly.
        /// </summary>
        public static readonly DependencyProperty FooterTemplateProperty = DependencyProperty.RegisterAttached(
            "FooterTemplate",
            typeof(DataTemplate),
            typeof(APWindow),
            new FrameworkPropertyMetadata(null));

        [System.ComponentModel.Description("Gets the FooterTemplate.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static DataTemplate GetFooterTemplate(UIElement element)
        {
            return (DataTemplate)element.GetValue(FooterTemplateProperty);
        }

        [System.ComponentModel.Description("Sets the FooterTemplate.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetFooterTemplate(UIElement element, DataTemplate value)
        {
            element.SetValue(FooterTemplateProperty, value);
        }

        #endregion

        #region Header

        /// <summary>
        /// Header mirrors Footer: arbitrary content defaulting to null, with its template kept
        /// separately in HeaderTemplate.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached(
            "Header",
            typeof(object),
            typeof(APWindow),
            new FrameworkPropertyMetadata(null));

        [System.ComponentModel.Description("Gets the Header.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static object GetHeader(UIElement element)
        {
            return element.GetValue(HeaderProperty);
        }

        [System.ComponentModel.Description("Sets the Header.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetHeader(UIElement element, object value)
        {
            element.SetValue(HeaderProperty, value);
        }

        #endregion

        #region HeaderTemplate

        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.RegisterAttached(
            "HeaderTemplate",
            typeof(DataTemplate),
            typeof(APWindow),
            new FrameworkPropertyMetadata(null));

        [System.ComponentModel.Description("Gets the HeaderTemplate.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static DataTemplate GetHeaderTemplate(UIElement element)
        {
            return (DataTemplate)element.GetValue(HeaderTemplateProperty);
        }

        [System.ComponentModel.Description("Sets the HeaderTemplate.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetHeaderTemplate(UIElement element, DataTemplate value)
        {
            element.SetValue(HeaderTemplateProperty, value);
        }

        #endregion

        #region MaximizeRestoreWindowCommand

        /// <summary>
        /// Registered the same way as CloseWindowCommand, with a null default and no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty MaximizeRestoreWindowCommandProperty =
         DependencyProperty.RegisterAttached(
             "MaximizeRestoreWindowCommand",
             typeof(DelegateCommandBase),
             typeof(APWindow),
             new FrameworkPropertyMetadata(null));

        [System.ComponentModel.Description("Gets the MaximizeRestoreWindowCommand.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static DelegateCommandBase GetMaximizeRestoreWindowCommand(UIElement element)
        {
            return (DelegateCommandBase)element.GetValue(MaximizeRestoreWindowCommandProperty);
        }

        [System.ComponentModel.Description("Sets the MaximizeRestoreWindowCommand.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetMaximizeRestoreWindowCommand(UIElement element, DelegateCommandBase value)
        {
            element.SetValue(MaximizeRestoreWindowCommandProperty, value);
        }

        #endregion

        #region MinimizeWindowCommand

        /// <summary>
        /// Same registration as the other two command slots; the three commands are stored per
        /// element and never invoked by this class.
        /// </summary>
        public static readonly DependencyProperty MinimizeWindowCommandProperty =
         DependencyProperty.RegisterAttached(
             "MinimizeWindowCommand",
             typeof(DelegateCommandBase),
             typeof(APWindow),
             new FrameworkPropertyMetadata(null));

        [System.ComponentModel.Description("Gets the MinimizeWindowCommand.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static DelegateCommandBase GetMinimizeWindowCommand(UIElement element)
        {
            return (DelegateCommandBase)element.GetValue(MinimizeWindowCommandProperty);
        }

        [System.ComponentModel.Description("Sets the MinimizeWindowCommand.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetMinimizeWindowCommand(UIElement element, DelegateCommandBase value)
        {
            element.SetValue(MinimizeWindowCommandProperty, value);
        }

        #endregion

        #region SizeToContent

        /// <summary>
        /// This is the only registration with a change callback; the default is Manual, and WPF
        /// runs the callback only when the effective value actually changes, so setting Manual on
        /// an element that already has Manual does nothing.
        /// </summary>
        public static readonly DependencyProperty SizeToContentProperty = DependencyProperty.RegisterAttached(
            "SizeToContent",
            typeof(SizeToContent),
            typeof(APWindow),
            new FrameworkPropertyMetadata(SizeToContent.Manual, SizeToContentPropertyChanged));

        [System.ComponentModel.Description("Gets the SizeToContent.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static SizeToContent GetSizeToContent(UIElement element)
        {
            return (SizeToContent)element.GetValue(SizeToContentProperty);
        }

        [System.ComponentModel.Description("Sets the SizeToContent.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetSizeToContent(UIElement element, SizeToContent value)
        {
            element.SetValue(SizeToContentProperty, value);
        }

        /// <summary>
        /// Applies a new SizeToContent value to a Window in two stages: the mode is copied at once,
        /// and for non-Manual modes a deferred pass writes explicit sizes taken from the rendered
        /// content.
        /// </summary>
        private static void SizeToContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as Window;
            // The property can be attached to any UIElement, but only a Window is resized; on
            // other elements the value is just stored and the callback stops here.
            if (self == null)
            {
                return;
            }

            // NewValue is never null, since the property holds an enum value type, so the unboxing
            // is direct.
            var sizeToContent = (SizeToContent)e.NewValue;
            self.SizeToContent = sizeToContent;
            // Manual needs no measuring pass: the window keeps whatever size it already has, so
            // the callback ends after copying the mode.
            if (sizeToContent == SizeToContent.Manual)
            {
                return;
            }

            // The measuring is queued at Loaded priority so it runs after pending layout work,
            // when the content root has real ActualWidth and ActualHeight values instead of the
            // zeros a window not yet laid out can report. The lambda captures this change's mode,
            // so if the value changes again before the pass runs, each queued pass uses the mode
            // of the change that queued it.
            self.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // The window's first visual child is taken as the content root. If there is none
                    // or it is not a FrameworkElement, the window is left as set above.
                    var contentRoot = VisualTreeHelper.GetChildrenCount(self) > 0
                        ? VisualTreeHelper.GetChild(self, 0) as FrameworkElement
                        : null;
                    // With no usable content root, the window keeps the mode set directly in the
                    // callback and no explicit sizes are written.
                    if (contentRoot == null)
                    {
                        return;
                    }

                    // The mode is dropped to Manual while the explicit sizes are written, so they
                    // take effect as fixed values, and it is restored at the end so the requested
                    // mode is in force again.
                    self.SizeToContent = SizeToContent.Manual;
                    // For WidthAndHeight with a content root measuring 640 by 480, Height becomes
                    // 480 here and Width 640 below; for Height alone only Height is written and
                    // Width keeps its current value.
                    if (sizeToContent == SizeToContent.Height || sizeToContent == SizeToContent.WidthAndHeight)
                    {
                        self.Height = contentRoot.ActualHeight;
                    }

                    // Width is handled the same way: set for Width and WidthAndHeight, left alone
                    // for Height.
                    if (sizeToContent == SizeToContent.Width || sizeToContent == SizeToContent.WidthAndHeight)
                    {
                        self.Width = contentRoot.ActualWidth;
                    }

                    // Reapplies the mode captured when the change happened, not any value the
                    // property may hold by the time this pass runs.
                    self.SizeToContent = sizeToContent;
                }),
                DispatcherPriority.Loaded);
        }

        #endregion

        #region WindowStyle

        /// <summary>
        /// Uses the CustomWindowStyle enum rather than the built-in WPF WindowStyle type, defaults
        /// to Normal and, like most properties here, has no change callback, so setting it only
        /// stores the value.
        /// </summary>
        public static readonly DependencyProperty WindowStyleProperty = DependencyProperty.RegisterAttached(
            "WindowStyle",
            typeof(CustomWindowStyle),
            typeof(APWindow),
            new FrameworkPropertyMetadata(CustomWindowStyle.Normal));

        [System.ComponentModel.Description("Gets the WindowStyle.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static CustomWindowStyle GetWindowStyle(UIElement element)
        {
            // The cast is safe for the same reason as in the flag getters: only CustomWindowStyle
            // values can be stored under this property.
            return (CustomWindowStyle)element.GetValue(WindowStyleProperty);
        }

        [System.ComponentModel.Description("Sets the WindowStyle.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetWindowStyle(UIElement element, CustomWindowStyle value)
        {
            element.SetValue(WindowStyleProperty, value);
        }

        #endregion
    }
}
