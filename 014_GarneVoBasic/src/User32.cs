using System;
using System.Runtime.InteropServices;

namespace GarneVo.Basic
{
    /// <summary>
    /// User32
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// WM_USER
        /// </summary>
        public const uint WM_USER = 0x0400;

        /// <summary>
        /// SendMessage
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="wMsg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hwnd, uint wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// PostMessage
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="wMsg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hwnd, uint wMsg, IntPtr wParam, IntPtr lParam);
    }
}
