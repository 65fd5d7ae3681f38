using System;
using log4net;

namespace LannoLix.Services
{
    /// <summary>
    /// Process-wide logger of the viewer. Lazy&lt;T&gt; creates the single instance once, even
    /// under concurrent first access.
    /// </summary>
    public class LoggerService
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoggerService));

        private static readonly Lazy<LoggerService> MySingleton = new Lazy<LoggerService>(() => new LoggerService());

        public static LoggerService Instance
        {
            get
            {
                return MySingleton.Value;
            }
        }

        /// <summary>
        /// Writes two entries: where the exception happened, e.g. "Exception in Foo.Bar", then its
        /// message and stack trace. A null type leaves only the method name.
        /// </summary>
        public void LogException(Type classtype, string methodname, Exception e)
        {
            _logger.Error((classtype != null)
                ? string.Format("Exception in {0}.{1}", classtype, methodname)
                : string.Format("Exception in {0}", methodname));
            _logger.Error(string.Format("Report: {0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace));
        }
    }
}
