using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using GarneVo.Basic;

namespace Pridanex.DBHost.Service.Install
{
	/// <summary>
	/// RunInstaller(true) lets ManagedInstallerClass find this installer in the assembly.
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
	public class PridanexDBInstaller : System.Configuration.Install.Installer
	{
		const int StopTimeout = 10;			//Timeout used to stop services in seconds
		/// <summary>
		/// Must equal the name Program checks in IsServiceInstalled.
		/// </summary>
		const string TelreBex = "PridanexDAService";

		public PridanexDBInstaller()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The service is started right after registration instead of waiting for a reboot; the
		/// result is ignored, so a failed start does not fail the install.
		/// </summary>
		private void ServiceInstaller1AfterInstall(object sender, InstallEventArgs e)
		{

			StartDbService();
		}

		private bool StopDbService()
		{
			var pridanexService = new GarneVo.Basic.ServiceBase();

			//if the service is not running return
			if (!pridanexService.IsServiceRunning(TelreBex))
			{
				return true;
			}

			ServiceControllerStatus status;

			try
			{
				var timeout = new TimeSpan(0, 0, StopTimeout);
				status = pridanexService.StopService(TelreBex, timeout);
			}
			catch (Exception)
			{
				return false;
			}
			// Any state other than Stopped when the timeout ends counts as failure.
			return status == ServiceControllerStatus.Stopped;
		}

		private bool StartDbService()
		{
			var pridanexService = new GarneVo.Basic.ServiceBase();

			//if the service is already running then return
			if (pridanexService.IsServiceRunning(TelreBex))
			{
				return true;
			}

			ServiceControllerStatus status;

			try
			{
				// The start waits at most 5 seconds, half the stop timeout.
				var timeout = new TimeSpan(0, 0, 5);
				status = pridanexService.StartService(TelreBex, null, timeout);
			}
			catch (Exception)
			{
				return false;
			}

			if (status != ServiceControllerStatus.Running)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		private bool IsServiceInstalled()
		{
			ServiceController installedService =
				ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == TelreBex);
			
			return installedService != null;
		}

		/// <summary>
		/// Uninstalls the service, synchronous
		/// </summary>
		private void UninstallService()
		{
			string entryAssemblyLocation;
			// Determine where this Assembly resides located
			try
			{
				entryAssemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
			}
			catch(Exception)
			{
				// If GetExecutingAssembly fails, then the
				// installer should abort!
				return;
			}
			if (!String.IsNullOrEmpty(entryAssemblyLocation))
			{
				// We are now going to uninstall - the function does that for us
				ManagedInstallerClass.InstallHelper(new []{"/u", System.Reflection.Assembly.GetExecutingAssembly().Location});
			}
		}

		/// <summary>
		/// Installs the service
		/// By default service starts within installer
		/// </summary>
		private void InstallService()
		{
			ManagedInstallerClass.InstallHelper(new[]{System.Reflection.Assembly.GetExecutingAssembly().Location});
		}

		/// <summary>
		/// Initialize the service, called within the constructor
		/// </summary>
		private void InitializeComponent()
		{
			//Initialize all project installer components
			var serviceProcessInstaller1 = new ServiceProcessInstaller();
			var serviceInstaller1 = new ServiceInstaller
			{
				Description = "Pridanex Data Access Service",
				DisplayName = "PridanexDBHostService",
				ServiceName = TelreBex,
				StartType = ServiceStartMode.Automatic

			};
			// Need to intercept after installer
			serviceInstaller1.AfterInstall += ServiceInstaller1AfterInstall;

			//Set the service context as the machain credentials, installs service as a system service
			serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
			serviceProcessInstaller1.Password = null;
			serviceProcessInstaller1.Username = null;

			this.Installers.Add(serviceProcessInstaller1);
			this.Installers.Add(serviceInstaller1);

		}
	}
}
