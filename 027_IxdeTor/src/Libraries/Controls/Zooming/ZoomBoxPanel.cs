/*
 * Lays out each child scaled, either fitted into the panel or at a zoom taken from a tick value.
 * Setting ZoomTick, directly, through a binding or through the IncreaseZoom and DecreaseZoom
 * commands, recomputes ZoomValue, switches ZoomMode to Custom and asks for a new arrange. In
 * FitPage mode ArrangeOverride instead derives ZoomValue from the panel size and the child's
 * natural size. Measure gives children unlimited room, so their DesiredSize is the unscaled size
 * that the arrange step multiplies and centres.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxdeTor.Libraries.Controls.Zooming
{
  /// <summary>
  /// Panel that shows its child scaled: fitted to the panel (FitPage) or at the zoom set by
  /// ZoomTick. Tick 50 is 100 %, every 10 ticks double or halve the zoom.
  /// </summary>
  public class ZoomBoxPanel : Panel
  {
    public enum EZoomMode
    {
      FitPage,
      Custom
    }

    /// <summary>
    /// Tick step of the IncreaseZoom and DecreaseZoom commands.
    /// </summary>
    private const double ZoomTickStep = 5d;

    /// <summary>
    /// Two-way by default, so a tick changed by the zoom commands flows back to a bound source.
    /// </summary>
    public static readonly DependencyProperty ZoomTickProperty = DependencyProperty.Register("ZoomTick", typeof (Double), typeof (ZoomBoxPanel), new FrameworkPropertyMetadata(50d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedZoomTick));

    public static readonly DependencyProperty MinZoomTickProperty = DependencyProperty.Register("MinZoomTick", typeof (Double), typeof (ZoomBoxPanel), new FrameworkPropertyMetadata(0d));

    public static readonly DependencyProperty MaxZoomTickProperty = DependencyProperty.Register("MaxZoomTick", typeof (Double), typeof (ZoomBoxPanel), new FrameworkPropertyMetadata(100d));

    public static readonly DependencyProperty ZoomValueProperty = DependencyProperty.Register("ZoomValue", typeof (Double), typeof (ZoomBoxPanel), new FrameworkPropertyMetadata(100d));

    /// <summary>
    /// AffectsArrange makes a switch back to FitPage re-fit the child at once.
    /// </summary>
    public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof (EZoomMode), typeof (ZoomBoxPanel), new FrameworkPropertyMetadata(EZoomMode.FitPage, FrameworkPropertyMetadataOptions.AffectsArrange));

    public Double ZoomTick
    {
      get { return (Double) GetValue(ZoomTickProperty); }
      set { SetValue(ZoomTickProperty, value); }
    }

    public Double MinZoomTick
    {
      get { return (Double) GetValue(MinZoomTickProperty); }
      set { SetValue(MinZoomTickProperty, value); }
    }

    public Double MaxZoomTick
    {
      get { return (Double) GetValue(MaxZoomTickProperty); }
      set { SetValue(MaxZoomTickProperty, value); }
    }

    /// <summary>
    /// Zoom in percent, as shown.
    /// </summary>
    public Double ZoomValue
    {
      get { return (Double) GetValue(ZoomValueProperty); }
      set { SetValue(ZoomValueProperty, value); }
    }

    public EZoomMode ZoomMode
    {
      get { return (EZoomMode) GetValue(ZoomModeProperty); }
      set { SetValue(ZoomModeProperty, value); }
    }

    public ZoomBoxPanel()
    {
      // Focusable lets the panel take keyboard focus, so the zoom commands bound below can reach
      // it.
      Focusable = true;
      // A child zoomed larger than the panel gets a negative offset in ArrangeOverride; clipping
      // keeps it inside the panel.
      ClipToBounds = true;

      // The commands move by 5 ticks, a factor of 2^0.5 (about 1.41), and clamp to MinZoomTick and
      // MaxZoomTick; setting ZoomTick directly is not clamped.
      CommandBindings.Add(new CommandBinding(NavigationCommands.IncreaseZoom, (s, e) => ZoomTick = Math.Min(ZoomTick + ZoomTickStep, MaxZoomTick)));
      CommandBindings.Add(new CommandBinding(NavigationCommands.DecreaseZoom, (s, e) => ZoomTick = Math.Max(ZoomTick - ZoomTickStep, MinZoomTick)));
    }

    /// <summary>
    /// A set tick leaves FitPage and zooms by the tick.
    /// </summary>
    private static void PropertyChangedZoomTick(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var panel = (ZoomBoxPanel) d;
      // Example: tick 60 gives 100 * 2^1 = 200 %, tick 40 gives 50 %, tick 0 gives 3.125 % and
      // tick 100 gives 3200 %.
      panel.ZoomValue = 100d * Math.Pow(2d, ((Double) e.NewValue - 50d) / 10d);
      // Nothing in the panel returns to FitPage; ZoomMode must be set back from outside. Setting
      // the tick it already has does not run this callback.
      panel.ZoomMode = EZoomMode.Custom;
      panel.InvalidateArrange();
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      // Unbounded size, so DesiredSize is the child's natural size and the basis of every zoom.
      foreach (UIElement child in InternalChildren)
        child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

      // The panel asks for no size of its own and takes whatever space its parent arranges.
      return new Size();
    }

    /// <summary>
    /// Each child is centred; a child larger than the panel is clipped.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
      foreach (UIElement child in InternalChildren)
      {
        var size = child.DesiredSize;
        // Example: panel 800x600, child 1600x900 gives min(0.5, 0.667) = 0.5, so ZoomValue 50. A
        // child with zero width or height keeps the previous ZoomValue and avoids a division by
        // zero.
        if (ZoomMode == EZoomMode.FitPage && size.Width > 0 && size.Height > 0)
          ZoomValue = 100d * Math.Min(finalSize.Width / size.Width, finalSize.Height / size.Height);

        var width = size.Width * ZoomValue / 100d;
        var height = size.Height * ZoomValue / 100d;
        // Continuing the example: 800x450 is placed at (0, 75), centred vertically.
        child.Arrange(new Rect((finalSize.Width - width) / 2d, (finalSize.Height - height) / 2d, width, height));
      }
      return finalSize;
    }
  }
}
