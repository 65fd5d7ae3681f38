using System;
using System.Windows;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Administration.UI;
using Pridanex.HRSoft.Framework.Modules.Archive.BL;
using Pridanex.HRSoft.Framework.Modules.Archive.UI;
using Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI;
using Pridanex.HRSoft.Framework.Modules.Rework;
using Pridanex.HRSoft.Framework.Modules.UserManagement.BL;
using Pridanex.HRSoft.Framework.Modules.UserManagement.UI;
using Pridanex.HRSoft.Framework.UI.Data.Events;
using Pridanex.HRSoft.Framework.UI.Data.Services.DialogService;
using Pridanex.HRSoft.Framework.UI.Data.Services.LoadingService;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService;
using Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.HR550.HRSoftControl;
using Pridanex.HRSoft.HR550.Modules.Administration;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.HRSoft2
{
    /// <summary>
    /// Start of HRSoft2: the services as single instances of the container, the module catalogue,
    /// the shell window with the ShellViewModel, and the log-in window whenever a
    /// ShowLoginWindowEvent asks for it (the first time right after the start).
    /// </summary>
    public class Bootstrapper : UnityBootstrapper, IEventHandler<ShowLoginWindowEvent>
    {
        /// <summary>
        /// The modules, initialised in this order.
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            ((ModuleCatalog)ModuleCatalog)
                .AddModule(typeof(DataAccessLayerModule))
                .AddModule(typeof(UserManagementBusinessLogicModule))
                .AddModule(typeof(HRSoftControl550Module))
                .AddModule(typeof(ArchiveBusinessLogicModule))
                .AddModule(typeof(UserManagementModule))
                .AddModule(typeof(ReworkModule))
                .AddModule(typeof(ProfileManagementModule))
                .AddModule(typeof(AdministrationHr550Module))
                .AddModule(typeof(AdministrationModule))
                .AddModule(typeof(ArchiveModule));
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILocalizationService, LocalizationService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IZipService, ZipService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IModuleNavigationService, ModuleNavigationService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IToolbarService, ToolbarService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILoadingService, LoadingService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IResourceService, ResourceService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<INotificationService, NotificationService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IPridanexSettingManager, PridanexSettingManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ICloudService, PridanexFtpService>(new ContainerControlledLifetimeManager());

            // The texts of the services and dialogs the shell and all modules use.
            var localizationService = Container.Resolve<ILocalizationService>();
            localizationService.RegisterLocalizationManager(Framework.UI.Data.Properties.Resources.ResourceManager);
            localizationService.RegisterLocalizationManager(Framework.UI.UI.Properties.Resources.ResourceManager);
        }

        protected override DependencyObject CreateShell()
        {
            return new Shell { DataContext = Container.Resolve<ShellViewModel>() };
        }

        /// <summary>
        /// Shows the shell and asks for the log-in; the log-in window opens once the start is done.
        /// </summary>
        protected override void InitializeShell()
        {
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();

            var eventAggregator = Container.Resolve<IEventAggregator>();
            // The toolbar service follows the active user's permissions but does not subscribe itself.
            eventAggregator.Subscribe(Container.Resolve<IToolbarService>());
            eventAggregator.Subscribe(this);
            eventAggregator.Publish(new ShowLoginWindowEvent());
        }

        /// <summary>
        /// Opens the log-in window on the UI thread (the user manager publishes this event on a
        /// background thread after a log-out).
        /// </summary>
        public void HandleEvent(ShowLoginWindowEvent @event)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                new LoginWindow(Container.Resolve<IPridanexUserManager>()) { Owner = (Window)Shell }.ShowDialog()));
        }
    }
}
