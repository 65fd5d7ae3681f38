using System;
using System.Collections.Generic;
using System.Reflection;

namespace DorviTro.Core.Diagnostics
{
    /// <summary>
    /// Framework tracing: every message becomes a <see cref="TraceRecord"/> handed to all
    /// registered listeners.
    /// </summary>
    public static class Trace
    {
        private static readonly List<ITraceListener> listeners = new List<ITraceListener>();

        private static readonly string application = GetApplicationName();

        private static string GetApplicationName()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
        }

        public static void AddListener(ITraceListener listener)
        {
            lock (listeners)
            {
                if (!listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        public static void RemoveListener(ITraceListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        public static void Write(TraceTypes traceType, string message)
        {
            ITraceListener[] current;
            lock (listeners)
            {
                current = listeners.ToArray();
            }

            TraceRecord record = new TraceRecord(traceType, application, message);
            foreach (ITraceListener listener in current)
            {
                listener.OnNewRecord(record);
            }
        }

        public static void Write(Exception ex)
        {
            Write(TraceTypes.Error, ex.ToString());
        }

        public static void WriteInfo(string format, params object[] args)
        {
            Write(TraceTypes.Info, Format(format, args));
        }

        public static void WriteError(string format, params object[] args)
        {
            Write(TraceTypes.Error, Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : string.Format(format, args);
        }
    }
}
