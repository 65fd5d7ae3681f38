/*
 * P/Invoke declarations for the OpenGL 1.1 and GLU functions the controls call, with the enum
 * values those functions take; the WGL calls bind a rendering context to a device context. A
 * context is created with wglCreateContext and made current on the calling thread with
 * wglMakeCurrent before gl and glu calls take effect, then deleted with wglDeleteContext.
 */
using System;
using System.Runtime.InteropServices;

namespace DorviTro.Core.OpenGL
{
    /// <summary>
    /// OpenGL 1.1, GLU and WGL entry points used by the OpenGL controls.
    /// </summary>
    public static class gl
    {
        private const string OpenGL32 = "opengl32.dll";
        private const string Glu32 = "glu32.dll";

        /// <summary>
        /// Values from the OpenGL 1.1 header. The buffer bits are ORed into the glClear mask, e.g.
        /// GL_COLOR_BUFFER_BIT | GL_DEPTH_BUFFER_BIT = 0x4100.
        /// </summary>
        public const uint GL_LINES = 0x0001;
        public const uint GL_DEPTH_BUFFER_BIT = 0x00000100;
        public const uint GL_COLOR_BUFFER_BIT = 0x00004000;
        public const int GL_TRUE = 1;
        public const uint GL_FRONT_AND_BACK = 0x0408;
        public const uint GL_LIGHTING = 0x0B50;
        public const uint GL_LIGHT_MODEL_TWO_SIDE = 0x0B52;
        public const uint GL_COLOR_MATERIAL = 0x0B57;
        public const uint GL_DEPTH_TEST = 0x0B71;
        /// <summary>
        /// For glGetIntegerv this query writes x, y, width and height, so its array needs four
        /// elements.
        /// </summary>
        public const uint GL_VIEWPORT = 0x0BA2;
        public const uint GL_UNSIGNED_BYTE = 0x1401;
        public const uint GL_AMBIENT = 0x1200;
        public const uint GL_DIFFUSE = 0x1201;
        public const uint GL_SPECULAR = 0x1202;
        public const uint GL_POSITION = 0x1203;
        public const uint GL_EMISSION = 0x1600;
        public const uint GL_SHININESS = 0x1601;
        public const uint GL_MODELVIEW = 0x1700;
        public const uint GL_PROJECTION = 0x1701;
        public const uint GL_LIGHT0 = 0x4000;

        /// <summary>
        /// Returns IntPtr.Zero on failure; SetLastError lets Marshal.GetLastWin32Error report the
        /// reason.
        /// </summary>
        [DllImport(OpenGL32, SetLastError = true)]
        public static extern IntPtr wglCreateContext(IntPtr hdc);

        /// <summary>
        /// Returns nonzero on success; passing IntPtr.Zero as the context releases the current one
        /// from the thread.
        /// </summary>
        [DllImport(OpenGL32, SetLastError = true)]
        public static extern int wglMakeCurrent(IntPtr hdc, IntPtr hglrc);

        [DllImport(OpenGL32)]
        public static extern int wglDeleteContext(IntPtr hglrc);

        [DllImport(OpenGL32)]
        public static extern void glEnable(uint cap);

        [DllImport(OpenGL32)]
        public static extern void glGetIntegerv(uint pname, int[] data);

        /// <summary>
        /// pixels must point to a buffer large enough for width × height pixels in the given format
        /// and type.
        /// </summary>
        [DllImport(OpenGL32)]
        public static extern void glReadPixels(int x, int y, int width, int height, uint format, uint type, IntPtr pixels);

        [DllImport(OpenGL32)]
        public static extern void glViewport(int x, int y, int width, int height);

        [DllImport(OpenGL32)]
        public static extern void glMatrixMode(uint mode);

        [DllImport(OpenGL32)]
        public static extern void glLoadIdentity();

        [DllImport(OpenGL32)]
        public static extern void glClearColor(float red, float green, float blue, float alpha);

        [DllImport(OpenGL32)]
        public static extern void glClear(uint mask);

        [DllImport(OpenGL32)]
        public static extern void glTranslated(double x, double y, double z);

        [DllImport(OpenGL32)]
        public static extern void glRotated(double angle, double x, double y, double z);

        [DllImport(OpenGL32)]
        public static extern void glColor3ub(byte red, byte green, byte blue);

        [DllImport(OpenGL32)]
        public static extern void glLightModeli(uint pname, int param);

        /// <summary>
        /// Vector parameters such as GL_POSITION or GL_AMBIENT take four floats; GL_SHININESS is a
        /// single value passed through glMaterialf.
        /// </summary>
        [DllImport(OpenGL32)]
        public static extern void glLightfv(uint light, uint pname, float[] parameters);

        [DllImport(OpenGL32)]
        public static extern void glMaterialfv(uint face, uint pname, float[] parameters);

        [DllImport(OpenGL32)]
        public static extern void glMaterialf(uint face, uint pname, float param);

        /// <summary>
        /// glBegin and glEnd bracket the vertex calls; with GL_LINES each pair of glVertex3d calls
        /// draws one segment.
        /// </summary>
        [DllImport(OpenGL32)]
        public static extern void glBegin(uint mode);

        [DllImport(OpenGL32)]
        public static extern void glVertex3d(double x, double y, double z);

        [DllImport(OpenGL32)]
        public static extern void glEnd();

        [DllImport(Glu32)]
        public static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);
    }
}
