/*
 * Starts the WPF application: once the base startup work has run, it builds a BootStrapper and
 * calls its Run.
 */
using System.Windows; 

namespace LogReport
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var bootStrapper = new BootStrapper();
            bootStrapper.Run();
        }
    }
}
