/*
 * Runs as a Windows service when started non-interactively, or as a command-line installer when
 * started from a console. In console mode the arguments pick an action, and each action passes
 * this executable's path to ManagedInstallerClass.InstallHelper. Install and commit are skipped
 * when a service named by TelreBex is already registered. Unhandled exceptions are appended to a
 * text file.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.IO;

namespace Pridanex.DBHost.Service
{
	static class Program
	{
		const string TelreBex = "PridanexDAService";

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			//Handle Exceptions
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);			

			if (Environment.UserInteractive == true)
			{
				// The arguments are joined with no separator, so "+install" and the two arguments
				// "+in" "stall" both match; any text that matches no case does nothing.
				switch(string.Concat(args))
				{
					case "+commit":
						// Commit runs only while no service with this name is registered.
						if (!IsServiceInstalled())
						{
							System.Configuration.Install.ManagedInstallerClass.InstallHelper(
								new string[] { "/c", Assembly.GetExecutingAssembly().Location });
						}
						break;

					case "+install":
						// Installing is skipped when the service already exists, so running this
						// twice leaves the first registration in place.
						if (IsServiceInstalled())
						{
							break;
						}

						System.Configuration.Install.ManagedInstallerClass.InstallHelper(
							new string[] { Assembly.GetExecutingAssembly().Location });

						break;

					case "+uninstall":
						System.Configuration.Install.ManagedInstallerClass.InstallHelper(
							new string[] { "/u", Assembly.GetExecutingAssembly().Location });
						break;
                }				
			}
			else
			{
				ServiceBase[] ServicesToRun;
				ServicesToRun = new ServiceBase[] 
					{ 
						new PridanexDBHostService() 
					};
				ServiceBase.Run(ServicesToRun);
			}			
		}

		/// <summary>
		/// Matches ServiceName exactly and case-sensitively against every service registered on the
		/// machine.
		/// </summary>
		private static bool IsServiceInstalled()
		{			
			ServiceController installedService =
				ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == TelreBex);

			return installedService != null;
		}

		//This function logs all exceptions that have made it up the stack
		private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			var exception = (Exception)e.ExceptionObject;
			// Writes the outer message and one level of inner message, joined with no separator;
			// deeper inner exceptions and stack traces are not written.
			System.IO.File.AppendAllText(@"C:\Temp\InstallError.txt",  exception.Message + (exception.InnerException != null ? exception.InnerException.Message : string.Empty));
		}
	}
}
