using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using IxdeTor.Services;
using IxdeTor.ViewModels.MainWindow;
using LanreRia.Wcf.Constants;
using LannoLix.Constants;
using LannoLix.Services;

namespace IxdeTor
{
  /// <summary>
  /// The image server starts the viewer with one argument "&lt;address&gt;;&lt;language&gt;",
  /// e.g. "net.tcp://localhost:38211/HrBlServer;de-DE".
  /// </summary>
  public partial class App : Application
  {
    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      // Without an argument the viewer connects to the server's default address.
      var args = (e.Args.Length > 0 ? e.Args[0] : WcfConstants.BlServerWcfAddress).Split(new[] { AppConstants.SemicolonSeparator }, StringSplitOptions.None);
      if (args.Length > 1)
        CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(args[1]);

      // The window shows the same view model that the server callbacks feed.
      var mainvm = (MainViewModel)ViewModelResolverService.Instance.Resolve(typeof(MainViewModel));
      mainvm.SetDefaultImage();
      MainWindow = new MainWindow { DataContext = mainvm };
      MainWindow.Show();

      ServerComService.Instance.AttacheToImageServer(args[0]);
    }

    protected override void OnExit(ExitEventArgs e)
    {
      ServerComService.Instance.SendCloseSessionRequest();
      ServerComService.Instance.DetacheFromImageServer();

      base.OnExit(e);
    }
  }
}
