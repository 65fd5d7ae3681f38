namespace AIn
{
    using System;
    using System.Windows.Forms;
    using HR600DemoAppUEye;

    /// <summary>
    /// The Main class of the AIn Application.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Must run before the first window is created; otherwise this call throws
            // InvalidOperationException.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
