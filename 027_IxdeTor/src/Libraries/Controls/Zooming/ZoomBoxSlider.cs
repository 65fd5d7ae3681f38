/*
 * Mirrors the zoom state of an assigned ZoomBoxPanel and handles the standard zoom navigation
 * commands on top of a fade-away base control. Assigning ZoomBox runs PropertyChangedZoomBox,
 * which binds ZoomValue, MinZoomTick and MaxZoomTick one-way and ZoomTick two-way to the panel's
 * properties of the same names. Each change of ZoomValue clears FadeAway on the base control. The
 * Zoom, IncreaseZoom and DecreaseZoom command bindings registered in the constructor act on the
 * panel and then move keyboard focus to TargetElement, or to the panel when no target is set.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace IxdeTor.Libraries.Controls.Zooming
{
  public class ZoomBoxSlider : WpfFadeAwayControl
  {
    #region Dependencyproperties

    /// <summary>
    /// DependencyProperty for <see cref="ZoomTick"/>
    /// </summary>
    private static readonly DependencyProperty ZoomTickProperty = DependencyProperty.Register("ZoomTick", typeof (Double), typeof (ZoomBoxSlider), new FrameworkPropertyMetadata(50d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal));

    /// <summary>
    /// DependencyProperty for <see cref="MinZoomTick"/>
    /// </summary>
    private static readonly DependencyProperty MinZoomTickProperty = DependencyProperty.Register("MinZoomTick", typeof (Double), typeof (ZoomBoxSlider), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal));

    /// <summary>
    /// DependencyProperty for <see cref="MaxZoomTick"/>
    /// </summary>
    private static readonly DependencyProperty MaxZoomTickProperty = DependencyProperty.Register("MaxZoomTick", typeof (Double), typeof (ZoomBoxSlider), new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal));

    /// <summary>
    /// DependencyProperty for <see cref="ZoomValue"/>
    /// </summary>
    private static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("ZoomValue", typeof (Double), typeof (ZoomBoxSlider), new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, PropertyChangedZoom));

    /// <summary>
    /// static constructor
    /// </summary>
    static ZoomBoxSlider()
    {
      // Points the default style key at this type so that a theme style keyed by ZoomBoxSlider is
      // picked up rather than the base control's style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof (ZoomBoxSlider), new FrameworkPropertyMetadata(typeof (ZoomBoxSlider)));
    }

    /// <summary>
    /// Validation callback for ZoomBox: null or a ZoomBoxPanel passes; any other value makes WPF
    /// reject the assignment with an ArgumentException.
    /// </summary>
    private static bool ValidateIsZoomBox(object value)
    {
      return ((value == null) || (value is ZoomBoxPanel));
    }

    /// <summary>
    /// Validation callback for TargetElement, accepting null or any UIElement.
    /// </summary>
    private static bool ValidateIsUiElement(object value)
    {
      return ((value == null) || (value is UIElement));

    }


    /// <summary>
    /// DependencyProperty for <see cref="ZoomBox"/>
    /// </summary>
    private static readonly DependencyProperty ZoomBoxProperty = DependencyProperty.Register("ZoomBox", typeof (ZoomBoxPanel), typeof (ZoomBoxSlider), new FrameworkPropertyMetadata(null, PropertyChangedZoomBox), new ValidateValueCallback(ValidateIsZoomBox));

    /// <summary>
    /// DependencyProperty for <see cref="TargetElement"/>
    /// </summary>
    private static readonly DependencyProperty TargetElementProperty = DependencyProperty.Register("TargetElement", typeof (UIElement), typeof (ZoomBoxSlider), new FrameworkPropertyMetadata((PropertyChangedCallback) null), new ValidateValueCallback(ValidateIsUiElement));

    /// <summary>
    /// gets/sets the value of the dependencyproperty <see cref="ZoomTickProperty"/>
    /// </summary>
    public Double ZoomTick
    {
      get
      {
        return (Double) GetValue(ZoomTickProperty);
      }
      set
      {
        SetValue(ZoomTickProperty, value);
      }
    }

    /// <summary>
    /// gets/sets the value of the dependencyproperty <see cref="MinZoomTickProperty"/>
    /// </summary>
    public Double MinZoomTick
    {
      get
      {
        return (Double) GetValue(MinZoomTickProperty);
      }
      set
      {
        SetValue(MinZoomTickProperty, value);
      }
    }

    /// <summary>
    /// gets/sets the value of the dependencyproperty <see cref="MaxZoomTickProperty"/>
    /// </summary>
    public Double MaxZoomTick
    {
      get
      {
        return (Double) GetValue(MaxZoomTickProperty);
      }
      set
      {
        SetValue(MaxZoomTickProperty, value);
      }
    }

    /// <summary>
    /// gets/sets the value of the dependencyproperty <see cref="ZoomProperty"/>
    /// </summary>
    public Double ZoomValue
    {
      get
      {
        return (Double) GetValue(ZoomProperty);
      }
      set
      {
        SetValue(ZoomProperty, value);
      }
    }

    /// <summary>
    /// gets/sets the value of the dependencyproperty <see cref="ZoomBoxProperty"/>
    /// </summary>
    public ZoomBoxPanel ZoomBox
    {
      get
      {
        return (ZoomBoxPanel) GetValue(ZoomBoxProperty);
      }
      set
      {
        SetValue(ZoomBoxProperty, value);
      }
    }

    /// <summary>
    /// gets/sets the value of the dependencyproperty <see cref="TargetElementProperty"/>
    /// </summary>
    public UIElement TargetElement
    {
      get
      {
        return (UIElement) GetValue(TargetElementProperty);
      }
      set
      {
        SetValue(TargetElementProperty, value);
      }
    }

    /// <summary>
    /// Static change callback for ZoomBox; the `as` cast keeps it from acting on any object that is
    /// not a ZoomBoxSlider.
    /// </summary>
    private static void PropertyChangedZoomBox(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ZoomBoxSlider zoomboxSlider = d as ZoomBoxSlider;
      if (zoomboxSlider != null)
        zoomboxSlider.ZoomBoxChangeEvent();
    }

    /// <summary>
    /// Setting ZoomBox to null changes no bindings. SetBinding replaces any earlier binding on the
    /// same property, so assigning a new panel retargets all four properties to it.
    /// </summary>
    private void ZoomBoxChangeEvent()
    {
      if (ZoomBox != null)
      {
        // ZoomValue is only read from the panel, while ZoomTick is two-way so moving the slider
        // writes the tick back to the panel.
        Binding b = new Binding
                    {
                      Source = ZoomBox,
                      Path = new PropertyPath("ZoomValue"),
                      Mode = BindingMode.OneWay
                    };
        BindingOperations.SetBinding(this, ZoomProperty, b);

        b = new Binding
            {
              Source = ZoomBox,
              Path = new PropertyPath("ZoomTick"),
              Mode = BindingMode.TwoWay
            };
        BindingOperations.SetBinding(this, ZoomTickProperty, b);

        b = new Binding
            {
              Source = ZoomBox,
              Path = new PropertyPath("MinZoomTick"),
              Mode = BindingMode.OneWay
            };
        BindingOperations.SetBinding(this, MinZoomTickProperty, b);

        b = new Binding
            {
              Source = ZoomBox,
              Path = new PropertyPath("MaxZoomTick"),
              Mode = BindingMode.OneWay
            };
        BindingOperations.SetBinding(this, MaxZoomTickProperty, b);
      }
    }

    #endregion Dependencyproperties

    #region constructor

    public ZoomBoxSlider()
    {
      SetUpCommands();
    }

    /// <summary>
    /// Registered on this control, so the handlers run when one of these commands is routed to the
    /// slider or to an element inside it.
    /// </summary>
    private void SetUpCommands()
    {
      CommandBinding commandBinding = new CommandBinding(NavigationCommands.Zoom, ZoomCommandExecuted, ZoomCommand_CanExecute);
      CommandBindings.Add(commandBinding);

      commandBinding = new CommandBinding(NavigationCommands.IncreaseZoom, IncreaseZoomCommandExecuted, IncreaseZoomCommandCanExecute);
      CommandBindings.Add(commandBinding);

      commandBinding = new CommandBinding(NavigationCommands.DecreaseZoom, DecreaseZoomCommandExecuted, DecreaseZoomCommandCanExecute);
      CommandBindings.Add(commandBinding);
    }

    /// <summary>
    /// Zoom (fit page) stays enabled even when no ZoomBox is assigned; the executed handler then
    /// only moves focus.
    /// </summary>
    private void ZoomCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// Enabled only below the upper bound. With the defaults (tick 50, max 100) it is enabled; once
    /// ZoomTick reaches 100 it is disabled.
    /// </summary>
    private void IncreaseZoomCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ZoomTick < MaxZoomTick;
    }

    /// <summary>
    /// Mirror of the increase check: disabled once ZoomTick has come down to MinZoomTick.
    /// </summary>
    private void DecreaseZoomCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ZoomTick > MinZoomTick;
    }

    private void ZoomCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (ZoomBox != null)
        ZoomBox.ZoomMode = ZoomBoxPanel.EZoomMode.FitPage;
      FocusOnTarget();
    }

    /// <summary>
    /// Re-executes the same command with the panel as target, so the panel's own handler performs
    /// the zoom step; the slider itself does not change any value.
    /// </summary>
    private void IncreaseZoomCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (ZoomBox != null)
        NavigationCommands.IncreaseZoom.Execute(null, ZoomBox);
      FocusOnTarget();
    }

    private void DecreaseZoomCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (ZoomBox != null)
        NavigationCommands.DecreaseZoom.Execute(null, ZoomBox);
      FocusOnTarget();
    }

    /// <summary>
    /// Runs for every ZoomValue change, including those pushed in through the one-way binding from
    /// the panel.
    /// </summary>
    private static void PropertyChangedZoom(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ZoomBoxSlider zoomboxSlider = d as ZoomBoxSlider;
      if (zoomboxSlider != null)
        zoomboxSlider.FadeAway = false;
    }

    /// <summary>
    /// TargetElement takes precedence; ZoomBox is only the fallback. With neither set, focus is
    /// left where it is.
    /// </summary>
    private void FocusOnTarget()
    {
      if (TargetElement != null)
      {
        TargetElement.Focus();
        return;
      }

      if (ZoomBox != null)
        ZoomBox.Focus();
    }

    #endregion constructor
  }
}
