/*
 * Prism bootstrap of the log viewer. It registers the configuration module, resolves the shell and
 * its view model from Unity, then makes the shell the main window and shows it.
 */
using System.Windows;
using ConfigurationManagerModel;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace LogReport
{
    /// <summary>
    /// Start of the program: catalogue with the ConfigurationManagerModule, Unity container and the
    /// shell window bound to the ShellWindowViewModel.
    /// </summary>
    public class BootStrapper : UnityBootstrapper
    {
        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();
            ((ModuleCatalog)ModuleCatalog).AddModule(typeof(ConfigurationManagerModule));
        }

        protected override DependencyObject CreateShell()
        {
            var shell = Container.Resolve<ShellWindow>();
            // The DataContext is set before the shell is returned, so bindings see the view model
            // once the window is shown.
            shell.DataContext = Container.Resolve<ShellWindowViewModel>();
            return shell;
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();
            // Shell is typed as DependencyObject, hence the cast to Window.
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }
    }
}
