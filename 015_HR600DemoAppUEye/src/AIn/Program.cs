namespace AIn
{
    using System;
    using System.Configuration;
    using System.Windows.Forms;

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

            var settings = ConfigurationManager.AppSettings;
            Application.Run(new MainForm(bool.Parse(settings["Simulation"]), settings["Hr600MbiSerialNumber"],
                                         byte.Parse(settings["Hr600MbiReceiver"]), settings["Language"]));
        }
    }
}
