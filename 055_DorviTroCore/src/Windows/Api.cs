/*
 * Native entry points for two concerns: the GDI/User32 calls that give a window a device context
 * with an OpenGL-capable pixel format, and the processor affinity of threads. The affinity
 * wrappers choose their path with the isWindows flag. On Windows they call Kernel32 through
 * NativeMethods; on other platforms they call libc's sched_getaffinity and sched_setaffinity for
 * the calling thread and ignore the handle argument. Masks are passed as uint, one bit per
 * processor, with bit 0 for the first.
 */
using System;
using System.Runtime.InteropServices;

namespace DorviTro.Core.Windows
{
    /// <summary>
    /// Native calls of the framework: GDI/User32 for the OpenGL window and the processor affinity of
    /// the worker threads (Kernel32 on Windows, sched_setaffinity elsewhere).
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Only Win32NT counts as Windows; every other platform takes the libc path.
        /// </summary>
        private static readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        #region Pixel format

        /// <summary>
        /// Flag values for PIXELFORMATDESCRIPTOR.dwFlags, combined with |, e.g. DRAW_TO_WINDOW |
        /// SUPPORT_OPENGL | DOUBLEBUFFER = 0x25.
        /// </summary>
        [Flags]
        public enum PFD
        {
            MAIN_PLANE = 0,
            DOUBLEBUFFER = 0x00000001,
            DRAW_TO_WINDOW = 0x00000004,
            SUPPORT_OPENGL = 0x00000020,
            /// <summary>
            /// TYPE_RGBA and MAIN_PLANE are zero, so they serve as the values of iPixelType and
            /// iLayerType rather than as bits to OR in.
            /// </summary>
            TYPE_RGBA = 0
        }

        /// <summary>
        /// Sequential layout keeps the field order and sizes of the native descriptor, which
        /// ChoosePixelFormat and SetPixelFormat read through ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PIXELFORMATDESCRIPTOR
        {
            public ushort nSize;
            public ushort nVersion;
            public uint dwFlags;
            public byte iPixelType;
            public byte cColorBits;
            public byte cRedBits;
            public byte cRedShift;
            public byte cGreenBits;
            public byte cGreenShift;
            public byte cBlueBits;
            public byte cBlueShift;
            public byte cAlphaBits;
            public byte cAlphaShift;
            public byte cAccumBits;
            public byte cAccumRedBits;
            public byte cAccumGreenBits;
            public byte cAccumBlueBits;
            public byte cAccumAlphaBits;
            public byte cDepthBits;
            public byte cStencilBits;
            public byte cAuxBuffers;
            public byte iLayerType;
            public byte bReserved;
            public uint dwLayerMask;
            public uint dwVisibleMask;
            public uint dwDamageMask;

            /// <summary>
            /// Sets the size and version, an RGBA format with 24 colour and 32 depth bits, and the
            /// given flags and layer.
            /// </summary>
            public void Initialize(int dwFlags, int iLayerType)
            {
                // nSize must hold the marshalled size of the struct; fields not set here keep
                // their zero defaults.
                this.nSize = (ushort)Marshal.SizeOf(typeof(PIXELFORMATDESCRIPTOR));
                this.nVersion = 1;
                this.dwFlags = (uint)dwFlags;
                this.iPixelType = (byte)PFD.TYPE_RGBA;
                this.cColorBits = 24;
                this.cDepthBits = 32;
                this.iLayerType = (byte)iLayerType;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Returns the index of the closest matching format, or 0 on failure. That index is then
        /// passed to SetPixelFormat, which a window accepts only once.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int ChoosePixelFormat(IntPtr hdc, ref PIXELFORMATDESCRIPTOR ppfd);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int SetPixelFormat(IntPtr hdc, int iPixelFormat, ref PIXELFORMATDESCRIPTOR ppfd);

        [DllImport("gdi32.dll")]
        public static extern int SwapBuffers(IntPtr hdc);

        #endregion

        #region Processor affinity

        /// <summary>
        /// Pseudo handle of the calling thread.
        /// </summary>
        public static IntPtr GetCurrentThread()
        {
            // Off Windows this handle is a constant that the libc path never reads, because that
            // path passes pid 0 for the calling thread.
            return isWindows ? NativeMethods.GetCurrentThread() : new IntPtr(-2);
        }

        /// <summary>
        /// Pseudo handle of the calling process.
        /// </summary>
        public static IntPtr GetCurrentProcess()
        {
            return isWindows ? NativeMethods.GetCurrentProcess() : new IntPtr(-1);
        }

        public static bool GetProcessAffinityMask(IntPtr hProcess, out uint lpProcessAffinityMask, out uint lpSystemAffinityMask)
        {
            if (isWindows)
            {
                UIntPtr processMask, systemMask;
                bool result = NativeMethods.GetProcessAffinityMask(hProcess, out processMask, out systemMask);
                // The UIntPtr masks are cut to their low 32 bits, so only processors 0 to 31
                // appear in the results.
                lpProcessAffinityMask = (uint)processMask.ToUInt64();
                lpSystemAffinityMask = (uint)systemMask.ToUInt64();
                return result;
            }

            ulong mask;
            // pid 0 addresses the calling thread, and the 8-byte set size reads the first 64
            // processors; a nonzero return means failure.
            bool success = NativeMethods.sched_getaffinity(0, new IntPtr(sizeof(ulong)), out mask) == 0;
            lpProcessAffinityMask = success ? (uint)mask : 0;
            // The system mask is built from the processor count. For example, 4 processors give (1
            // << 4) - 1 = 0xF, and a count of 32 or more sets all bits because the shift would not
            // fit.
            lpSystemAffinityMask = Environment.ProcessorCount >= 32 ? uint.MaxValue : (1u << Environment.ProcessorCount) - 1;
            return success;
        }

        /// <summary>
        /// Restricts the thread to the processors in the mask and returns the previous mask, or 0
        /// on failure. Off Windows the mask applies to the calling thread.
        /// </summary>
        public static uint SetThreadAffinityMask(IntPtr hThread, uint dwThreadAffinityMask)
        {
            if (isWindows)
            {
                return (uint)NativeMethods.SetThreadAffinityMask(hThread, new UIntPtr(dwThreadAffinityMask)).ToUInt64();
            }

            ulong previous;
            // The current mask is read first because sched_setaffinity does not return the
            // previous one, unlike SetThreadAffinityMask.
            if (NativeMethods.sched_getaffinity(0, new IntPtr(sizeof(ulong)), out previous) != 0)
            {
                return 0;
            }

            ulong mask = dwThreadAffinityMask;
            // Success returns the earlier mask cut to 32 bits; failure returns 0, as the Windows
            // call does.
            return NativeMethods.sched_setaffinity(0, new IntPtr(sizeof(ulong)), ref mask) == 0 ? (uint)previous : 0;
        }

        #endregion

        private static class NativeMethods
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr GetCurrentThread();

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetCurrentProcess();

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetProcessAffinityMask(IntPtr hProcess, out UIntPtr lpProcessAffinityMask, out UIntPtr lpSystemAffinityMask);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern UIntPtr SetThreadAffinityMask(IntPtr hThread, UIntPtr dwThreadAffinityMask);

            [DllImport("libc", SetLastError = true)]
            public static extern int sched_getaffinity(int pid, IntPtr cpusetsize, out ulong mask);

            [DllImport("libc", SetLastError = true)]
            public static extern int sched_setaffinity(int pid, IntPtr cpusetsize, ref ulong mask);
        }
    }
}
