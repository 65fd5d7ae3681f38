using System;
using System.Runtime.InteropServices;

namespace GarneVo.Basic
{
    /// <summary>
    /// Gdi32
    /// </summary>
    public static class Gdi32
    {
        /// <summary>
        /// DeleteObject
        /// </summary>
        /// <param name="hObject"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
