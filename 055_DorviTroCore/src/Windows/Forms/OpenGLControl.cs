/*
 * Hosts a WGL OpenGL rendering context on the control's window and draws a lit scene, by default
 * three colored axes, translated and rotated by fields the user changes with the mouse. The
 * constructor binds the context, and paint, resize and bitmap capture each make it current only
 * for their own work and release it afterwards. Subclasses hook in through OnPreparePFD,
 * OnInitScene, OnSetViewport, SetProjection and DrawScene. A mouse drag rotates, pans or zooms the
 * scene. A timer keeps applying the last rotation step after release, which gives a spin.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DorviTro.Core.OpenGL;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DorviTro.Core.Windows.Forms
{
  public class OpenGLControl : UserControl
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Timer timer;

    /// <summary>
    /// The window's device context and the GL context created on it. Both are released on disposal,
    /// or when creation fails.
    /// </summary>
    protected IntPtr m_hDC = IntPtr.Zero;
    protected IntPtr m_hRC = IntPtr.Zero;

    private bool m_bDisposed = false;

    private double m_dTransX = 0;
    private double m_dTransY = 0;
    /// <summary>
    /// Places the scene two units down the negative Z axis, in front of the eye and beyond the 0.01
    /// near plane.
    /// </summary>
    private double m_dTransZ = -2;

    private double m_dAngleX = 0;
    private double m_dAngleY = 0;
    private double m_dAngleZ = 0;

    /// <summary>
    /// The last mouse position; each move computes its delta from it.
    /// </summary>
    private Point cursorPos = new Point();

    public OpenGLControl()
    {
      InitializeComponent();

      this.SetStyle(ControlStyles.ResizeRedraw, true);

      CreateOpenGLContext();
    }

    /// <summary>
    /// Each step depends on the one before it: device context, matching pixel format, setting that
    /// format, creating the context, then making it current. Any failure throws a Win32Exception
    /// with the last OS error, and the catch frees whatever was already created before rethrowing.
    /// </summary>
    protected virtual void CreateOpenGLContext()
    {
      try
      {
        Api.PIXELFORMATDESCRIPTOR pfd = new Api.PIXELFORMATDESCRIPTOR();

        pfd.Initialize(
          dwFlags: (int)(Api.PFD.DRAW_TO_WINDOW | Api.PFD.SUPPORT_OPENGL | Api.PFD.DOUBLEBUFFER),
          iLayerType: (int)Api.PFD.MAIN_PLANE);

        OnPreparePFD(ref pfd);

        // Reading Handle creates the window if it does not exist yet, so the context is bound
        // inside the constructor.
        m_hDC = Api.GetDC(this.Handle);
        if (m_hDC == IntPtr.Zero)
        {
          throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        int pixelFormat = Api.ChoosePixelFormat(m_hDC, ref pfd); // Choose a valid pixal format
        if (pixelFormat == 0)
        {
          throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        if (Api.SetPixelFormat(m_hDC, pixelFormat, ref pfd) == 0) // Set the pixal format
        {
          throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        m_hRC = gl.wglCreateContext(m_hDC); // create rendering context
        if (m_hRC == IntPtr.Zero)
        {
          throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        if (gl.wglMakeCurrent(m_hDC, m_hRC) == 0) // create current rendering context
        {
          throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        OnInitScene();

        // Released at once, so every later GL call must make the context current again.
        gl.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
      }
      catch (Exception)
      {
        if (m_hRC != IntPtr.Zero)
        {
          gl.wglDeleteContext(m_hRC);
        }

        if (m_hDC != IntPtr.Zero)
        {
          Api.ReleaseDC(this.Handle, m_hDC);
        }

        throw;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      // The GL handles are freed once only. Errors during the release are discarded so that
      // base.Dispose still runs.
      if (m_bDisposed)
      {
        return;
      }

      if (disposing)
      {
        try
        {
          gl.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);

          if (m_hRC != IntPtr.Zero)
          {
            gl.wglDeleteContext(m_hRC);
          }

          if (m_hDC != IntPtr.Zero)
          {
            Api.ReleaseDC(this.Handle, m_hDC);
          }

          m_bDisposed = true;

          m_hDC = m_hRC = IntPtr.Zero;
        }
        catch (Exception)
        {
        }
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Besides binding the context, this turns on lighting, light 0, depth testing and color
    /// material. Color material lets glColor drive the material's color. Each call should be paired
    /// with DeactivateContext.
    /// </summary>
    protected void ActivateContext()
    {
      gl.wglMakeCurrent(m_hDC, m_hRC);
      gl.glEnable(gl.GL_LIGHTING);
      gl.glEnable(gl.GL_LIGHT0);
      gl.glEnable(gl.GL_DEPTH_TEST);
      gl.glEnable(gl.GL_COLOR_MATERIAL);
    }

    protected void DeactivateContext()
    {
      gl.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
    }

    protected void SwapBuffers()
    {
      Api.SwapBuffers(m_hDC);
    }

    protected Bitmap ToBitmap()
    {
      return ToBitmap(PixelFormat.Format24bppRgb);
    }

    /// <summary>
    /// Renders a fresh frame into the back buffer without swapping it, then reads that buffer into
    /// a new bitmap the size of the viewport.
    /// </summary>
    protected Bitmap ToBitmap(PixelFormat pf)
    {
      this.ActivateContext();

      int[] viewport = new int[4];
      gl.glGetIntegerv(gl.GL_VIEWPORT, viewport);
      // An empty viewport yields null rather than a zero-size Bitmap.
      if (viewport[2] < 1 || viewport[3] < 1)
      {
        return null;
      }

      // Draw the current scene so the back buffer holds a defined image to read.
      this.RenderFrame();

      Rectangle rc = new Rectangle(0, 0, viewport[2], viewport[3]);
      Bitmap bm = new Bitmap(rc.Width, rc.Height, pf);
      BitmapData bd = bm.LockBits(rc, ImageLockMode.ReadWrite, pf);
      // BGR matches the in-memory byte order of Format24bppRgb and BGRA that of the 32-bit
      // formats. GL returns rows bottom-up, so
      // Rotate180FlipX, which equals a vertical flip, puts the top row first.
      if (Image.GetPixelFormatSize(pf) == 32)
      {
        gl.glReadPixels(0, 0, rc.Width, rc.Height, 0x80E1 /* GL_BGRA */, gl.GL_UNSIGNED_BYTE, bd.Scan0);
      }
      else
      {
        gl.glReadPixels(0, 0, rc.Width, rc.Height, 0x80E0 /* GL_BGR */, gl.GL_UNSIGNED_BYTE, bd.Scan0);
      }
      bm.UnlockBits(bd);
      bm.RotateFlip(RotateFlipType.Rotate180FlipX);

      this.DeactivateContext();

      return bm;
    }

    protected virtual void OnPreparePFD(ref Api.PIXELFORMATDESCRIPTOR pfd)
    {
    }

    protected virtual void OnInitScene()
    { 
    }

    /// <summary>
    /// Makes a square viewport whose side is the shorter dimension, centred along the longer one.
    /// For a 400 by 300 control: iDelta is 50, giving a viewport of x 50, y 0, size 300 by 300.
    /// </summary>
    protected virtual void OnSetViewport()
    {
      int width = Math.Min(this.Width, this.Height);
      int height = Math.Max(this.Width, this.Height);
      int iDelta = (height - width) / 2;

      int x = 0, y = iDelta;
      if (this.Width > this.Height)
      {
        x = iDelta;
        y = 0;
      }

      gl.glViewport(x, y, width, width);
    }

    protected virtual void SetProjection()
    {
      gl.glMatrixMode(gl.GL_PROJECTION);
      gl.glLoadIdentity();
      // A 45-degree field of view with aspect 1, which matches the square viewport, near plane
      // 0.01 and far plane 10000.
      gl.gluPerspective(45, 1, 0.01, 10000);
    }

    protected virtual void DrawScene()
    {
      this.DrawCoordinateSystem();
    }

    /// <summary>
    /// Оброботчик события изменения размера окна.
    /// </summary>
    /// <param name="e">Аргументы.
    /// </param>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      // Viewport and projection are state of the GL context, so it must be current while they are
      // set.
      gl.wglMakeCurrent(m_hDC, m_hRC);

      this.OnSetViewport();
      this.SetProjection();

      gl.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
    }

    /// <summary>
    /// The background erase is skipped; glClear in RenderFrame fills every pixel instead.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
    }

    public double AngleX
    {
      get { return m_dAngleX; }
      set
      {
        m_dAngleX = AngleLimit(value);
        this.Invalidate();
      }
    }

    public double AngleY
    {
      get { return m_dAngleY; }
      set
      {
        m_dAngleY = AngleLimit(value);
        this.Invalidate();
      }
    }

    public double AngleZ
    {
      get { return m_dAngleZ; }
      set
      {
        m_dAngleZ = AngleLimit(value);
        this.Invalidate();
      }
    }

    /// <summary>
    /// Steps the angle by 360 until it lies within -360 to 360. For example, 725 becomes 5 and -400
    /// becomes -40, while exactly 360 stays unchanged.
    /// </summary>
    private double AngleLimit(double value)
    {
      double angle = value;

      while (angle > 360)
      {
        angle -= 360;
      }

      while (angle < -360)
      {
        angle += 360;
      }

      return angle;
    }

    /// <summary>
    /// Runs each frame while the modelview matrix is still identity. The light position is
    /// therefore taken in eye coordinates, so the light stays fixed to the viewer while the scene
    /// turns.
    /// </summary>
    private void SetLight()
    {
      gl.glLightModeli(gl.GL_LIGHT_MODEL_TWO_SIDE, gl.GL_TRUE);

      float fCoef = 0.15F;
      float[] ambient = { fCoef, fCoef, fCoef, 0.0f };

      fCoef = 0.7F;
      float[] diffuse = { fCoef, fCoef, fCoef, 0.0f };

      fCoef = 0.5F;
      float[] specular = { fCoef, fCoef, fCoef, 0.0f };

      fCoef = 1.0F;
      float[] ambientMaterial = { fCoef, fCoef, fCoef, 0.0f };

      fCoef = 1.0F;
      float[] diffuseMaterial = { fCoef, fCoef, fCoef, 1.0f };

      fCoef = 0.4F;
      float[] specularMaterial = { fCoef, fCoef, fCoef, 0.0f };

      float fShinines = 89.6f;

      fCoef = 0.0F;
      float[] emitMaterial = { fCoef, fCoef, fCoef, 0.0f };

      // A w of 1 makes this a point light at eye-space (0,0,1), not a directional one.
      float[] position = { 0.0F, 0.0F, 1.0F, 1.0f };

      gl.glLightfv(gl.GL_LIGHT0, gl.GL_AMBIENT, ambient);
      gl.glLightfv(gl.GL_LIGHT0, gl.GL_DIFFUSE, diffuse);
      gl.glLightfv(gl.GL_LIGHT0, gl.GL_SPECULAR, specular);

      gl.glMaterialfv(gl.GL_FRONT_AND_BACK, gl.GL_AMBIENT, ambientMaterial);
      gl.glMaterialfv(gl.GL_FRONT_AND_BACK, gl.GL_DIFFUSE, diffuseMaterial);
      gl.glMaterialfv(gl.GL_FRONT_AND_BACK, gl.GL_SPECULAR, specularMaterial);
      gl.glMaterialf(gl.GL_FRONT_AND_BACK, gl.GL_SHININESS, fShinines);
      gl.glMaterialfv(gl.GL_FRONT_AND_BACK, gl.GL_EMISSION, emitMaterial);

      gl.glLightfv(gl.GL_LIGHT0, gl.GL_POSITION, position);
    }

    /// <summary>
    /// Activate, render, swap, deactivate: the finished frame appears only after the buffer swap.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      this.ActivateContext();

      this.RenderFrame();

      this.SwapBuffers();

      this.DeactivateContext();

      base.OnPaint(e);
    }

    /// <summary>Draws the scene into the back buffer of the current context.</summary>
    private void RenderFrame()
    {
      Color clrBackground = this.BackColor;

      gl.glClearColor(clrBackground.R / 255f, this.BackColor.G / 255f, this.BackColor.B / 255f, this.BackColor.A / 255f);
      gl.glClear(gl.GL_COLOR_BUFFER_BIT | gl.GL_DEPTH_BUFFER_BIT);

      gl.glMatrixMode(gl.GL_MODELVIEW);
      gl.glLoadIdentity();

      this.SetLight();

      // GL multiplies each call onto the right, so vertices are rotated about Z, then Y, then X,
      // and only then moved away from the eye.
      gl.glTranslated(m_dTransX, m_dTransY, m_dTransZ);

      gl.glRotated(m_dAngleX, 1.0f, 0.0f, 0.0f);
      gl.glRotated(m_dAngleY, 0.0f, 1.0f, 0.0f);
      gl.glRotated(m_dAngleZ, 0.0f, 0.0f, 1.0f);

      Color clrForground = this.ForeColor;
      // With color material enabled, ForeColor becomes the scene's material color until DrawScene
      // sets another.
      gl.glColor3ub(clrForground.R, this.ForeColor.G, this.ForeColor.B);

      this.DrawScene();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      cursorPos.X = e.X;
      cursorPos.Y = e.Y;

      // Capture keeps move events coming while the button is held, even outside the control.
      // OnMouseMove ignores moves without it.
      this.Capture = true;
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      this.Capture = false;
      // Spinning continues only if the final move's step exceeded 0.5 degrees on either axis,
      // which means more than 2 pixels at 4 pixels per degree. Ctrl drags zero the steps, so they
      // never start a spin.
      timer.Enabled = (Math.Abs(dShiftDX) > 0.5 || Math.Abs(dShiftDY) > 0.5);
    }

    private double dShiftDX;
    private double dShiftDY;

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (!this.Capture)
      {
        return;
      }

      // Vertical motion becomes rotation about X and horizontal motion about Y, at four pixels per
      // degree. For example, an 8-pixel drag downward gives dShiftDX 2.
      dShiftDX = (e.Y - cursorPos.Y) / 4.0;
      dShiftDY = (e.X - cursorPos.X) / 4.0;

      if (ModifierKeys == Keys.Control)
      {
        if (MouseButtons == MouseButtons.Right)
        {
          // Ctrl alone with the right button zooms. An 8-pixel downward drag moves the scene 0.1
          // units along Z.
          m_dTransZ += (dShiftDX + dShiftDY) / 20;
        }
        else
        {
          // Any other button with Ctrl pans, at 160 pixels per scene unit.
          m_dTransY -= dShiftDX / 40.0f;
          m_dTransX += dShiftDY / 40.0f;
        }

        // Panning and zooming leave no rotation step for the timer.
        dShiftDX = dShiftDY = 0;
      }
      else
      {
        double absAngleX = Math.Abs(AngleX);
        // When the X angle is between 90 and 270 degrees in either sign, the scene is upside down.
        // Reversing the horizontal step keeps the rotation following the mouse.
        if (90 < absAngleX && absAngleX < 270)
        {
          dShiftDY = -dShiftDY;
        }

        // Shift alone sends horizontal motion to Z rotation instead of Y.
        if (ModifierKeys == Keys.Shift)
        {
          AngleZ += dShiftDY;
          AngleX += dShiftDX;
        }
        else
        {
          AngleY += dShiftDY;
          AngleX += dShiftDX;
        }
      }

      cursorPos.X = e.X;
      cursorPos.Y = e.Y;

      this.Invalidate();
    }

    protected void DrawCoordinateSystem()
    {
      gl.glBegin(gl.GL_LINES);
    	     
      gl.glColor3ub(Color.Green.R, Color.Green.G, Color.Green.B);
      gl.glVertex3d(-1, 0, 0);
      gl.glVertex3d(1, 0, 0);

      gl.glColor3ub(Color.Red.R, Color.Red.G, Color.Red.B);
      gl.glVertex3d(0, -1, 0);
      gl.glVertex3d(0, 1, 0);

      gl.glColor3ub(Color.Blue.R, Color.Blue.G, Color.Blue.B);
      gl.glVertex3d(0, 0, -1);
      gl.glVertex3d(0, 0, 1);

      gl.glEnd();
    }

    /// <summary>
    /// Runs every 40 ms while enabled. It rotates about X and Y whatever modifier was held during
    /// the last drag.
    /// </summary>
    private void timer_Tick(object sender, EventArgs e)
    {
      AngleX += dShiftDX;
      AngleY += dShiftDY;

      this.Invalidate(false);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.timer = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      // 
      // timer
      // 
      this.timer.Interval = 40;
      this.timer.Tick += new System.EventHandler(this.timer_Tick);
      // 
      // OpenGLControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "OpenGLControl";
      this.Size = new System.Drawing.Size(405, 398);
      this.ResumeLayout(false);

    }
  }
}
