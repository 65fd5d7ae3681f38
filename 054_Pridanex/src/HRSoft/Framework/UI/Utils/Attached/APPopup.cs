/*
 * Attaches custom placement, offset and border-style values to WPF popups, plus a command that
 * closes a popup or context menu. Setting CustomPopupPlacementMode on a Popup fires the change
 * handler, which installs CustomPlacement as the popup's CustomPopupPlacementCallback, or removes
 * it when the mode is None. WPF then calls that callback with the popup size, target size and its
 * own offset. The callback passes them to GetCustomPlacementMode, which works out one position
 * relative to the target, corrected by the child's margin. HorizontalOffset, VerticalOffset and
 * PopupBorderStyle are only stored values with no handler here, and ClosePopupCommand closes its
 * parameter later on that object's dispatcher.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using Enums;
    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    /// APPopup Attached Properties.
    /// </summary>
    public static class APPopup
    {
        /// <summary>
        /// The Property Category.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer Popup Properties";

        /// <summary>
        /// The CustomPopupPlacementModeProperty.
        /// </summary>
        public static readonly DependencyProperty CustomPopupPlacementModeProperty =
            DependencyProperty.RegisterAttached(
                "CustomPopupPlacementMode",
                typeof(CustomPopupPlacementMode),
                typeof(APPopup),
                new FrameworkPropertyMetadata(CustomPopupPlacementMode.None, CustomPopupPlacementModePropertyChanged));

        /// <summary>
        /// The HorizontalOffset.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(APPopup), new FrameworkPropertyMetadata(default(double)));

        /// <summary>
        /// The PopupBorderStyle.
        /// </summary>
        public static readonly DependencyProperty PopupBorderStyleProperty =
            DependencyProperty.RegisterAttached("PopupBorderStyle", typeof(Style), typeof(APPopup), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The VerticalOffset.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
        DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(APPopup), new FrameworkPropertyMetadata(default(double)));

        /// <summary>
        /// Close Popup Command.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Ok, because it is an DependencyPropertyKey")]
        public static DelegateCommand<DependencyObject> ClosePopupCommand = new DelegateCommand<DependencyObject>(ExecuteClosePopupCommand);

        /// <summary>
        /// Gets the placement for a popup that has its CustomPopupPlacementMode set.
        /// </summary>
        /// <param name="popupSize">Size of the popup.</param>
        /// <param name="targetSize">Size of the target element.</param>
        /// <param name="offset">The offset value as computer by WPF</param>
        /// <returns>A set of possible locations for the popup.</returns>
        public static CustomPopupPlacement[] CustomPlacement(this Popup popup, Size popupSize, Size targetSize, Point offset)
        {
            // The child's margin is subtracted in every formula so the visible child, not its
            // margin, lines up with the target; a null child or one that is not a FrameworkElement
            // gives a zero Thickness, leaving plain size arithmetic.
            var child = popup.Child as FrameworkElement;
            var margin = child?.Margin ?? new Thickness();

            // The mode is read from the popup on every call, so changing it between two non-None
            // values takes effect at the next placement without re-registering the callback. Each
            // case returns a one-element array, so WPF gets only one candidate position.
            switch (GetCustomPopupPlacementMode(popup))
            {
                case CustomPopupPlacementMode.Bottom:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.Bottom, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.Top:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.Top, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.BottomLeft:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.BottomLeft, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.BottomRight:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.BottomRight, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.TopLeft:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.TopLeft, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.TopRight:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.TopRight, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.Left:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.Left, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.Right:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.Right, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.LeftTop:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.LeftTop, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.LeftBottom:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.LeftBottom, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.RightTop:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.RightTop, popupSize, targetSize, offset, margin),
                    };
                case CustomPopupPlacementMode.RightBottom:
                    return new[]
                    {
                        GetCustomPlacementMode(CustomPopupPlacementMode.RightBottom, popupSize, targetSize, offset, margin),
                    };
                // None or any value not listed gives null instead of a placement array.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the different popup placements depending of the placementMode.
        /// </summary>
        /// <param name="placementMode">The placementMode</param>
        /// <param name="popupSize">Size of the popup.</param>
        /// <param name="targetSize">Size of the target element.</param>
        /// <param name="offset">The offset value as computer by WPF</param>
        /// <param name="margin">The margins.</param>
        /// <param name="invertOffset">true / false</param>
        /// <returns>CustomPopupPlacement</returns>
        public static CustomPopupPlacement GetCustomPlacementMode(
            CustomPopupPlacementMode placementMode,
            Size popupSize,
            Size targetSize,
            Point offset,
            Thickness margin,
            bool invertOffset = false)
        {
            // Both offsets stay zero unless invertOffset is true. CustomPlacement never passes
            // that argument, so its calls always ignore the offset WPF supplies.
            double offsetX = 0d;
            double offsetY = 0d;

            if (invertOffset)
            {
                // The WPF offset is negated and doubled: an offset of (5, 3) gives offsetX = -10
                // and offsetY = -6.
                offsetX = -offset.X * 2;
                offsetY = -offset.Y * 2;
            }

            // Each point is measured from the target's top-left corner. Modes that sit above or
            // below the target add only offsetY, the plain Left and Right modes and the Left/Right
            // corner modes add only offsetX, and every case reports a horizontal primary axis.
            switch (placementMode)
            {
                // The x value uses only the popup width and right margin, not the target width.
                // With popup width 200 and margin.Right 10, x = -(200 - 10) / 2 = -95. With target
                // height 30 and margin.Top 4, y = 30 - 4 = 26, just below the target.
                case CustomPopupPlacementMode.Bottom:
                    return new CustomPopupPlacement(
                            new Point(x: -(popupSize.Width - margin.Right) / 2, y: targetSize.Height - margin.Top + offsetY),
                            PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.Top:
                    // Subtracting the full popup height puts the popup's bottom at the target's
                    // top. With height 120 and margin.Top 4, y = -120 - 4 = -124.
                    return new CustomPopupPlacement(
                        new Point(x: -(popupSize.Width - margin.Right) / 2, y: (-popupSize.Height) - margin.Top + offsetY),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.BottomLeft:
                    // x = -margin.Left lines the child's left edge up with the target's left edge,
                    // and the popup opens downward from the target's bottom.
                    return new CustomPopupPlacement(
                        new Point(x: -margin.Left, y: targetSize.Height - margin.Top + offsetY),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.BottomRight:
                    // Right edges line up: with popup width 200, margin.Left 10 and target width
                    // 80, x = -200 - 10 + 80 = -130.
                    return new CustomPopupPlacement(
                        new Point(x: -popupSize.Width - margin.Left + targetSize.Width, y: targetSize.Height - margin.Top + offsetY),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.TopLeft:
                    return new CustomPopupPlacement(
                        new Point(x: -margin.Left, y: (-popupSize.Height) - margin.Top + offsetY),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.TopRight:
                    // This uses the same right-edge alignment as BottomRight and the same
                    // above-target y as Top.
                    return new CustomPopupPlacement(
                        new Point(x: -popupSize.Width - margin.Left + targetSize.Width, y: (-popupSize.Height) - margin.Top + offsetY),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.Left:
                    // The y value centres the popup on the target vertically. With popup height
                    // 100, margin.Bottom 10 and target height 30, y = -(110) / 2 + 15 = -40. The x
                    // value puts the popup's right edge at the target's left edge.
                    return new CustomPopupPlacement(
                        new Point(x: -popupSize.Width - margin.Left + offsetX, y: (-(popupSize.Height + margin.Bottom) / 2) + (targetSize.Height / 2)),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.Right:
                    // The x value starts the popup at the target's right edge. The vertical
                    // centring is the same as Left.
                    return new CustomPopupPlacement(
                        new Point(x: targetSize.Width - margin.Left + offsetX, y: (-(popupSize.Height + margin.Bottom) / 2) + (targetSize.Height / 2)),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.LeftTop:
                    // y = -margin.Top lines up top edges, and offsetY is not applied here.
                    return new CustomPopupPlacement(
                        new Point(x: -popupSize.Width - margin.Left + offsetX, y: -margin.Top),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.LeftBottom:
                    // Bottom edges line up: with popup height 100, margin.Top 4 and target height
                    // 30, y = -100 - 4 + 30 = -74.
                    return new CustomPopupPlacement(
                        new Point(x: -popupSize.Width - margin.Left + offsetX, y: -popupSize.Height - margin.Top + targetSize.Height),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.RightTop:
                    // This is the right-side counterpart of LeftTop: the x value starts at the
                    // target's right edge and the top edges line up.
                    return new CustomPopupPlacement(
                        new Point(x: targetSize.Width - margin.Left + offsetX, y: -margin.Top),
                        PopupPrimaryAxis.Horizontal);
                case CustomPopupPlacementMode.RightBottom:
                    // This combines the right-side x value with the bottom-edge alignment used by
                    // LeftBottom.
                    return new CustomPopupPlacement(
                        new Point(x: targetSize.Width - margin.Left + offsetX, y: -popupSize.Height - margin.Top + targetSize.Height),
                        PopupPrimaryAxis.Horizontal);
                default:
                    // The default struct has a zero point and the default primary-axis value.
                    return default(CustomPopupPlacement);
            }
        }

        /// <summary>
        /// Gets the CustomPopupPlacementMode
        /// </summary>
        /// <param name="element">The Element</param>
        /// <returns>CustomPopupPlacementMode</returns>
        [Description("Gets the CustomPopupPlacementMode."), Category(PropertyCategory)]
        public static CustomPopupPlacementMode GetCustomPopupPlacementMode(UIElement element) => (CustomPopupPlacementMode)element.GetValue(CustomPopupPlacementModeProperty);

        /// <summary>
        /// Gets the HorizontalOffset
        /// </summary>
        /// <param name="element">The Element</param>
        /// <returns>The HorizontalOffset</returns>
        [Description("Gets the HorizontalOffset."), Category(PropertyCategory)]
        public static double GetHorizontalOffset(UIElement element) => (double)element.GetValue(HorizontalOffsetProperty);

        /// <summary>
        /// Gets the PopupBorderStyle
        /// </summary>
        /// <param name="element">The Element</param>
        /// <returns>The PopupBorderStyle</returns>
        [Description("Gets the PopupBorderStyle."), Category(PropertyCategory)]
        public static Style GetPopupBorderStyle(UIElement element) => (Style)element.GetValue(PopupBorderStyleProperty);

        /// <summary>
        /// Gets the VerticalOffset
        /// </summary>
        /// <param name="element">The Element</param>
        /// <returns>The VerticalOffset</returns>
        [Description("Gets the VerticalOffset."), Category(PropertyCategory)]
        public static double GetVerticalOffset(UIElement element) => (double)element.GetValue(VerticalOffsetProperty);

        /// <summary>
        /// Sets the CustomPopupPlacementMode
        /// </summary>
        /// <param name="element">The Element</param>
        /// <param name="value">The Value</param>
        [Description("Sets the CustomPopupPlacementMode."), Category(PropertyCategory)]
        public static void SetCustomPopupPlacementMode(UIElement element, CustomPopupPlacementMode value) => element.SetValue(CustomPopupPlacementModeProperty, value);

        /// <summary>
        /// Sets the HorizontalOffset
        /// </summary>
        /// <param name="element">The Element</param>
        /// <param name="value">The Value</param>
        [Description("Sets the HorizontalOffset."), Category(PropertyCategory)]
        public static void SetHorizontalOffset(UIElement element, double value) => element.SetValue(HorizontalOffsetProperty, value);

        /// <summary>
        /// Sets the PopupBorderStyle
        /// </summary>
        /// <param name="element">The Element</param>
        /// <param name="value">The Value</param>
        [Description("Sets the PopupBorderStyle."), Category(PropertyCategory)]
        public static void SetPopupBorderStyle(UIElement element, Style value) => element.SetValue(PopupBorderStyleProperty, value);

        /// <summary>
        /// Sets the VerticalOffset
        /// </summary>
        /// <param name="element">The Element</param>
        /// <param name="value">The Value</param>
        [Description("Sets the VerticalOffset."), Category(PropertyCategory)]
        public static void SetVerticalOffset(UIElement element, double value) => element.SetValue(VerticalOffsetProperty, value);

        /// <summary>
        /// CustomPopupPlacementModePropertyChanged.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The Event Arguments.</param>
        private static void CustomPopupPlacementModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property can be attached to any element. On anything that is not a Popup, the
            // value is stored but has no effect on placement.
            var popup = d as Popup;
            if (popup == null)
            {
                return;
            }

            // Clearing the callback for None stops WPF from using the custom placement for this
            // popup.
            if ((CustomPopupPlacementMode)e.NewValue == CustomPopupPlacementMode.None)
            {
                // Only the callback is changed here; Placement is never set, and WPF uses the
                // callback only when the popup's Placement is Custom.
                popup.CustomPopupPlacementCallback = null;
                return;
            }

            // The delegate is bound to this popup through the extension method, so each placement
            // call reads this popup's child and current mode.
            popup.CustomPopupPlacementCallback =
                new CustomPopupPlacementCallback(popup.CustomPlacement);
        }

        /// <summary>
        /// Execute Close Popup Command.
        /// </summary>
        /// <param name="obj">The attached dependency object.</param>
        private static void ExecuteClosePopupCommand(DependencyObject obj)
        {
            // A null command parameter is ignored, so executing the command without a target does
            // nothing.
            if (obj == null)
            {
                return;
            }

            // Closing is queued with BeginInvoke at DataBind priority on the target's own
            // dispatcher. It therefore runs after the current handler returns, not inside it, and
            // on the thread that owns the element. An empty argument array is passed because the
            // action takes no parameters.
            obj.Dispatcher.BeginInvoke(new Action(() =>
            {
                // ContextMenu is checked separately because it is not a Popup. An object that is
                // neither type is left unchanged.
                var contextMenu = obj as ContextMenu;
                if (contextMenu != null)
                {
                    contextMenu.IsOpen = false;
                    return;
                }

                var popup = obj as Popup;
                if (popup != null)
                {
                    // Setting IsOpen to false closes the popup; calling the command again on an
                    // already closed popup only sets the same value again.
                    popup.IsOpen = false;
                }
            }), DispatcherPriority.DataBind, new object[0]);
        }
    }
}
