/*
 * Sends each log event to two sinks: a LogWriter held by the single shared instance and a static
 * log4net logger. The writer is created on the first GetLogger call, in a Logs folder under the
 * program data folder, with its name and level taken from app settings. If that setup throws, a
 * fixed file name and the Debug level are used instead. Each Log method builds one message, naming
 * the class type when given and otherwise only the method, then writes it to both sinks.
 */
using log4net;
using Microsoft.Win32;
using System;
using GarneVo.Basic;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Pridanex.WCF.Lib.Services
{
    public class LoggerService
    {
        /// <summary>
        /// Every caller shares this one instance; the Lazy in its default mode builds it once, on
        /// first access.
        /// </summary>
        public static LoggerService Instance { get { return MySingleton.Value; } }
        private static readonly Lazy<LoggerService> MySingleton = new Lazy<LoggerService>(() =>
        {
            return new LoggerService();
        });

        private LogWriter _logWriter;        
        /// <summary>
        /// The log4net logger is named after the declaring type of this method, LoggerService, and
        /// is static, so it is shared by all callers.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The first call builds the writer; later calls return the same object.
        /// </summary>
        public LogWriter GetLogger()
        {
            if (_logWriter == null)
            {
                InitializeLogger();
            }
            return _logWriter;
        }

        public void LogException(Type classtype, string methodname, Exception e)
        {            
            string msg = (classtype != null) ? string.Format("Exception in {0}.{1}", classtype, methodname) : string.Format("Exception in {0}", methodname);
            // The writer receives three lines per exception (assembly name and version, location,
            // then message with stack trace), while log4net receives one entry carrying the
            // exception.
            GetLogger().WriteMessage("Error", string.Format("Assembly={0} version={1}", Assembly.GetExecutingAssembly().GetName(), Assembly.GetExecutingAssembly().GetName().Version));
            GetLogger().WriteMessage("Error", msg);
            GetLogger().WriteMessage("Error", string.Format("Report: {0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace));
            _logger.Error(msg, e);
        }

        public void LogMethodEnter(Type classtype, string methodname)
        {
            string msg = (classtype != null) ? string.Format("Enter {0}.{1}", classtype, methodname) : string.Format("Enter {0}", methodname);
            GetLogger().WriteMessage("Debug", msg);
            _logger.Debug(msg);
        }

        public void LogMethodQuit(Type classtype, string methodname)
        {
            string msg = (classtype != null) ? string.Format("Quit {0}.{1}", classtype, methodname) : string.Format("Quit {0}", methodname);
            GetLogger().WriteMessage("Debug", msg);
            _logger.Debug(msg);
        }

        public void LogMethodError(Type classtype, string methodname, string message)
        {
            string msg = (classtype != null) ? string.Format("Error in {0}.{1} {2}", classtype, methodname, message) : string.Format("Error in {0} {1}", methodname, message);
            GetLogger().WriteMessage("Error", msg);
            _logger.Error(msg);
        }

        public void LogMessage(Type classtype, string methodname, string message)
        {
            // A null class type gives " in Method text", otherwise " Type.Method text".
            string msg = (classtype != null) ? string.Format(" {0}.{1} {2}", classtype, methodname, message) : string.Format(" in {0} {1}", methodname, message);
            GetLogger().WriteMessage("Info", msg);
            _logger.Info(msg);
        }
        public void LogMethodTransactionError(Type classtype, string methodname)
        {
            GetLogger().WriteMessage("Error", (classtype != null) ? string.Format("Error in {0}.{1} {2}", classtype, methodname, "Operation canceled. Can't start transaction") :
                string.Format("Error in {0} {1}", methodname, "Operation canceled. Can't start transaction"));
            // log4net receives only the fixed text, at Info level, without the type or method
            // name.
            _logger.Info("Operation canceled. Can't start transaction");
        }

        public void LogDatabaseUpdateSuccess(int newVersion)
        {
            // For example, newVersion 12 gives "Database Update success to version: 12."
            string message = string.Format("Database Update success to version: {0}.", Convert.ToString(newVersion));
            GetLogger().WriteMessage("Info", message);
            _logger.Info(message);
        }

        public void LogDatabaseUpdateFail(int newVersion)
        {
            string message = string.Format("Database Update fialed to version: {0}.", Convert.ToString(newVersion));
            GetLogger().WriteMessage("Error", message);
            _logger.Error(message);
        }
    
        void InitializeLogger()
        {
            try
            {
                string programData = SpecialFolder.GetProgramDataFolder();
                // The two literals are joined, so the folder is the program data folder plus a
                // fixed subfolder path ending in Logs.
                var directoryInfo = System.IO.Path.Combine(programData, string.Format("{0}{1}", "PRIDANEX GmbH\\HRControl\\", "Logs"));
                FileUtil.CreateDirectory(directoryInfo);
                // File name and level come from the "logname" and "loglevel" app settings.
                _logWriter = new LogWriter(directoryInfo, ConfigurationManager.AppSettings["logname"], ConfigurationManager.AppSettings["loglevel"]);
                _logWriter.WriteMessage("Info", "Initialized Logger");
                _logger.Debug(string.Format("_logWriter = new LogWriter('{0}', '{1}', '{2}');", directoryInfo, ConfigurationManager.AppSettings["logname"], ConfigurationManager.AppSettings["loglevel"]));
            }
            catch (Exception ex)
            {
                // The fallback rebuilds the same folder but uses a fixed name pattern and Debug
                // level; an exception thrown here is not caught and reaches the caller of
                // GetLogger.
                var directoryInfo = System.IO.Path.Combine(SpecialFolder.GetProgramDataFolder(), string.Format("{0}{1}", "PRIDANEX GmbH\\HRControl\\", "Logs"));
                FileUtil.CreateDirectory(directoryInfo);
                _logWriter = new LogWriter(directoryInfo, "PridanexDBService_{0:d}.log", "Debug");
                _logWriter.WriteMessage("Info", "Initialized Logger");
                // The setup failure is reported only through log4net, after the fallback writer
                // has logged its own start.
                _logger.Error(ex.Message, ex);
            }
        }
    }   
}
