using System.Runtime.InteropServices;

namespace GarneVo.Basic
{
    /// <summary>
    /// Shell32
    /// </summary>
    public static class Shell32
    {
        /// <summary>
        /// SW_SHOW
        /// </summary>
        public const int SW_SHOW = 5;

        /// <summary>
        /// SW_HIDE
        /// </summary>
        public const int SW_HIDE = 0;

        /// <summary>
        /// ShellExecute
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="cmd"></param>
        /// <param name="file"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="swmode"></param>
        /// <returns></returns>
        [DllImport("shell32.dll")]
        public static extern long ShellExecute(int hwnd, string cmd, string file, string param1, string param2, int swmode);
    }
}
