/*
 * Offers one shared logger per process that writes level-tagged messages to a log file. The writer
 * is built the first time GetLogger is called, in the program-data logs folder, or in the
 * documents folder with another file name pattern if setting that up throws. The Log methods
 * format the class and method name into a header line and send it, sometimes with a second detail
 * line, through GetLogger.
 */
using System;
using System.IO;
using GarneVo.Basic;

namespace Pridanex.HR600.BusinessLayer.Service
{
    public class LoggerService
    {
        private LogWriter _logger;

        /// <summary>
        /// Lazy builds the single instance only when Instance is first read.
        /// </summary>
        private static readonly Lazy<LoggerService> MySingleton = new Lazy<LoggerService>(() => new LoggerService());

        public static LoggerService Instance
        {
            get
            {
                return MySingleton.Value;
            }
        }

        /// <summary>
        /// Every Log method goes through here, so the writer is built by the first message and
        /// reused after that.
        /// </summary>
        public LogWriter GetLogger()
        {
            if (_logger == null)
            {
                InitializeLogger();
            }
            return _logger;
        }

        public void LogException(Type classtype, string methodname, Exception e)
        {
            // With a null classtype only the method name is shown, for example "Exception in
            // Save".
            GetLogger().WriteMessage("Error", (classtype != null)
                ? string.Format("Exception in {0}.{1}", classtype, methodname)
                : string.Format("Exception in {0}", methodname));
            GetLogger().WriteMessage("Error", string.Format("Report: {0}{1}{2}", e.Message, Environment.NewLine,
                                                            e.StackTrace));
        }

        public void LogMethodEnter(Type classtype, string methodname)
        {
            GetLogger().WriteMessage("Debug", (classtype != null)
                ? string.Format("Enter {0}.{1}", classtype, methodname)
                : string.Format("Enter {0}", methodname));
        }
        public void LogMethodQuit(Type classtype, string methodname)
        {
            GetLogger().WriteMessage("Debug", (classtype != null)
                ? string.Format("Quit {0}.{1}", classtype, methodname)
                : string.Format("Quit {0}", methodname));
        }
        public void LogError(Type classtype, string methodname, string message)
        {
            GetLogger().WriteMessage("Error", (classtype != null)
                ? string.Format("Report Error in {0}.{1}", classtype, methodname)
                : string.Format("Report Error in {0}", methodname));
            GetLogger().WriteMessage("Error", string.Format("Report: {0}", message));
        }

        public void LogMessage(Type classtype, string methodname, string message)
        {
            // The header goes out at "Error" level and the message itself at "Info".
            GetLogger().WriteMessage("Error", (classtype != null)
                ? string.Format("Report Error in {0}.{1}", classtype, methodname)
                : string.Format("Report Error in {0}", methodname));

            GetLogger().WriteMessage("Info", string.Format("Report: {0}", message));
        }

        private void InitializeLogger()
        {
            try
            {
                var path = Path.Combine(SpecialFolder.GetProgramDataFolder(), "PRIDANEX GmbH\\HRControl\\Logs");
                FileUtil.CreateDirectory(path);


                _logger = new LogWriter(path, "PridanexBlLog_{0:d}.log", "Debug");
                _logger.WriteMessage("Info", "Initialized Logger");
            }
            catch (Exception)
            {
                string ldir = string.Format("{0}\\{1}\\",
                    SpecialFolder.GetMyDocumentsDir(), "PRIDANEX GmbH\\HRControl\\");

                _logger = new LogWriter(ldir, "PridanexBlService_{0:d}.log", "Debug");
            }
        }
    }
}
