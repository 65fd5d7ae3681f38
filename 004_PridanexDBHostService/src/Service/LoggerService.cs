/*
 * Holds one process-wide logger: Instance returns the lazily created LoggerService, and GetLogger
 * builds the LogWriter on first use. The writer goes in a ProgramData log folder, with its name
 * and level read from app settings. The helper methods add the class and method name to each
 * message, dropping the class part when the type is null. If setup fails, a fallback writer in the
 * My Documents folder logs at Debug level.
 */
using System;
using System.IO;
using GarneVo.Basic;

namespace Pridanex.DBHost.Service.Service
{
	public class LoggerService 
	{
		// Making it thread safe
		private static readonly Lazy<LoggerService> MySingleton
			= new Lazy<LoggerService>(() => new LoggerService());
		private GarneVo.Basic.LogWriter _logger;

		public static LoggerService Instance
		{
			get { return MySingleton.Value; }
		}

		public GarneVo.Basic.LogWriter GetLogger()
		{
			// The first call to any logging method triggers folder creation and writer
			// construction; later calls reuse the same writer.
			if (_logger == null)
			{
				InitializeLogger();
			}

			return _logger;
		}

		public void LogException(Type classtype, string methodname, Exception e)
		{
			// For example, a null type with method "Start" gives "Exception in Start"; a type
			// gives "Exception in Namespace.Class.Start".
			GetLogger().WriteMessage(
				"Error",
				classtype != null ? string.Format("Exception in {0}.{1}", classtype, methodname) : string.Format("Exception in {0}", methodname));
			// A second Error entry carries the message and the stack trace on separate lines.
			GetLogger().WriteMessage("Error", string.Format("Report: {0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace));
		}

		public void LogMethodEnter(Type classtype, string methodname)
		{
			GetLogger().WriteMessage("Debug", classtype != null ? string.Format("Enter {0}.{1}", classtype, methodname) : string.Format("Enter {0}", methodname));
		}

		public void LogMethodQuit(Type classtype, string methodname)
		{
			GetLogger().WriteMessage("Debug", classtype != null ? string.Format("Quit {0}.{1}", classtype, methodname) : string.Format("Quit {0}", methodname));
		}

		private void InitializeLogger()
		{
			try
			{
				var dirToCreate = Path.Combine(SpecialFolder.GetProgramDataFolder(),
														 string.Format("{0}{1}", "PRIDANEX GmbH\\HRControl\\", "Logs"));

				FileUtil.CreateDirectory(dirToCreate);

				// The file name and minimum level come from the "logname" and "loglevel" app
				// settings.
				_logger = new LogWriter(dirToCreate, System.Configuration.ConfigurationManager.AppSettings["logname"], System.Configuration.ConfigurationManager.AppSettings["loglevel"]);

				_logger.WriteMessage("Info", "Initialized Logger");
			}
			catch (Exception)
			{
				var errorLogFolder = string.Format("{0}\\{1}\\", SpecialFolder.GetMyDocumentsDir(), "PRIDANEX GmbH\\HRControl\\");

				// The fallback file name pattern is passed to LogWriter as is, with the level
				// fixed at "Debug".
				_logger = new LogWriter(errorLogFolder, "TelreBex_{0:d}.log", "Debug");
			}
		}
	}
}
