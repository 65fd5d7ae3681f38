using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace IxdeTor.Libraries.Controls
{
  /// <summary>
  /// Control that fades out while FadeAway is true and shows fully again when it turns false.
  /// It fades away when the mouse leaves it and comes back when the mouse enters.
  /// </summary>
  public class WpfFadeAwayControl : Control
  {
    /// <summary>
    /// DependencyProperty for <see cref="FadeAway"/>
    /// </summary>
    public static readonly DependencyProperty FadeAwayProperty = DependencyProperty.Register("FadeAway", typeof (bool), typeof (WpfFadeAwayControl), new FrameworkPropertyMetadata(false, PropertyChangedFadeAway));

    public bool FadeAway
    {
      get
      {
        return (bool) GetValue(FadeAwayProperty);
      }
      set
      {
        SetValue(FadeAwayProperty, value);
      }
    }

    private static void PropertyChangedFadeAway(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var control = (WpfFadeAwayControl) d;
      if ((bool) e.NewValue)
        control.BeginAnimation(OpacityProperty, new DoubleAnimation(0d, new Duration(TimeSpan.FromSeconds(2))));
      else
        control.BeginAnimation(OpacityProperty, null);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);
      FadeAway = false;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      FadeAway = true;
    }
  }
}
