/*
 * Draws a level meter as a row or column of equal bars, one per entry in the on-color array. Bars
 * below the current amplitude, counted from the bottom or the left, are filled with their own
 * color, and the rest with a dimmed copy of it. The Amplitude, Direction and BarsColor setters
 * write shared state under one lock and then request a repaint. Painting copies that state under
 * the same lock before it draws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms
{
  [System.ComponentModel.ToolboxItem(true)]
  public sealed class BarIndicator : Control
  {
    #region Constants

    /// <summary>
    /// Задает направление вывода баров.
    /// </summary>
    public enum Directions
    {
      Vertical,
      Horizontal
    }

    #endregion

    #region Fields

    private object locker = new object();
    private Directions direction;
    private Color[] barsOn;
    /// <summary>
    /// Each on color with R, G and B scaled by offCoefficient and alpha kept; for example Lime
    /// (0,255,0) at 0.33 becomes (0,84,0).
    /// </summary>
    private Color[] barsOff;
    private double offCoefficient = 0.33;
    private uint amplitude;

    private System.ComponentModel.IContainer components;

    #endregion

    #region Properties

    public double OffCoefficient
    {
      set
      {
        // Values above 1 are ignored silently. An accepted value rebuilds the off colors by
        // reassigning the current on colors.
        if (value <= 1)
        {
          offCoefficient = value;
          BarsColor = barsOn;
        }
      }
      get
      {
        return offCoefficient;
      }
    }

    public uint MaxAmplitude
    {
      get { return (uint)barsOn.Length; }
    }

    public uint Amplitude
    {
      get { return amplitude; }
      set
      {
        lock (locker)
        {
          // Clamped to the bar count, so 10 with seven bars stores 7.
          amplitude = Math.Min(value, MaxAmplitude);
        }

        Invalidate();
      }
    }

    public Directions Direction
    {
      get { return direction; }
      set
      {
        if (direction != value)
        {
          lock (locker)
          {
            direction = value;
          }

          Invalidate();
        }
      }
    }

    public Color[] BarsColor
    {
      set
      {
        // An empty array throws. Otherwise both arrays are replaced inside one lock, so a paint
        // never pairs on and off arrays of different lengths.
        if (value.Length > 0)
        {
          lock (locker)
          {
            double cfOld = offCoefficient;

            barsOn = value;

            barsOff = (Color[])barsOn.Clone();
            for (int i = 0; i < barsOff.Length; i++)
            {
              Color clr = barsOff[i];
              barsOff[i] = Color.FromArgb(clr.A, (int)(clr.R * cfOld), (int)(clr.G * cfOld), (int)(clr.B * cfOld));
            }
          }

          Invalidate();
        }
        else
        {
          throw new ArgumentOutOfRangeException("BarsColor", "Can not be 0");
        }
      }

      get
      {
        return barsOn;
      }
    }

    #endregion

    public BarIndicator()
    {
      InitializeComponent();

      BarsColor = new Color[]{Color.Lime, Color.Lime, Color.Lime, Color.Lime, Color.Orange, Color.Orange,
                              Color.Red};

      BackColor = Color.Black;

      SetStyle(ControlStyles.UserPaint
             | ControlStyles.ResizeRedraw
             | ControlStyles.AllPaintingInWmPaint
             | ControlStyles.OptimizedDoubleBuffer, true);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      DrawBarIndicator(e);
    }

    private void DrawBarIndicator(PaintEventArgs e)
    {
      #region Параметры для передачи в дествие отрисовки

      long intAmplitude = 0;
      Rectangle rect = ClientRectangle;

      float width = 0F, height = 0F;
      float stepX = 0F;
      float h = 0F;
      float originY = 0F;
      float stepY = 0F;

      Color[] clFg = null;
      Color[] clBg = null;
      Directions dir = Directions.Horizontal;

      #endregion

      lock (locker)
      {
        // A uint minus a long yields a long, so amplitude 0 gives -1 and every bar is drawn off.
        // Amplitude 3 gives 2, which lights bars 0 to 2.
        intAmplitude = amplitude - 1L;
        clFg = barsOn;
        clBg = barsOff;
        dir = Direction;
      }

      switch (dir)
      {
        case Directions.Vertical:
          width = rect.Width;
          height = (float)rect.Height / (float)clFg.Length;
          stepY = height;
          // Bar 0 sits at the bottom and later bars step upward. A 70-pixel height with seven bars
          // gives 10-pixel bars, with bar 0 at y 60 and bar 6 at y 0.
          originY = rect.Height - stepY;
          break;

        case Directions.Horizontal:
          width = (float)rect.Width / (float)clFg.Length;
          height = rect.Height;
          // stepY and originY stay 0, so the bars run left to right at full height.
          stepX = width;
          break;
      }

      for (int i = 0; i < clFg.Length; i++)
      {
        using (var br = new SolidBrush((i > intAmplitude) ? clBg[i] : clFg[i]))
        {
          float x = (i * stepX);
          float y = (originY - i * stepY);
          RectangleF local = new RectangleF(x, y, width, height);
          // Shrinks every side by one pixel, which leaves a two-pixel gap between neighbouring
          // bars.
          local.Inflate(-1F, -1F);
          e.Graphics.FillRectangle(br, local);
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      // 
      // BarIndicator
      // 

    }
  }
}
