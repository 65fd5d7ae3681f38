/*
 * Starts the WPF application by showing a splash image, running the Bootstrapper and closing the
 * splash once the run returns. If the run throws a Unity resolution failure whose requested type
 * prints as "IServiceLocator", the run is attempted once more. Any other failure propagates, and
 * the splash is then left open.
 */
using System;
using System.Windows;
using Pridanex.HRSoft.Framework.Common.Common;
using Pridanex.HRSoft.HRSoft2;
using log4net;

// ReSharper disable once CheckNamespace
namespace Pridanex.HRSoft.HRSoft2
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    public partial class App : Application
    {
        #region Methods

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Show(false) turns off automatic closing, so the splash stays up until the explicit
            // Close after the bootstrapper run.
            var splashScreen = new SplashScreen("Resources/SplashScreenHRSoft2.png");
            splashScreen.Show(false);
           

            var bootstrapper = new Bootstrapper();
            try
            {
                bootstrapper.Run();
            }
            catch (Microsoft.Practices.Unity.ResolutionFailedException ex)
            {
                if (ex.TypeRequested.ToString() == "IServiceLocator")
                {
                    bootstrapper.Run();
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }

            splashScreen.Close(TimeSpan.FromMilliseconds(0));
        }
        #endregion Methods
    }
}
