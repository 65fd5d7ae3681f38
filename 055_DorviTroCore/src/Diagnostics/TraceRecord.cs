using System;

namespace DorviTro.Core.Diagnostics
{
    /// <summary>
    /// One trace message with its kind, the writing application and the time it was written.
    /// </summary>
    public class TraceRecord
    {
        public TraceRecord(TraceTypes traceType, string application, string message)
        {
            this.TraceType = traceType;
            this.Application = application;
            this.Message = message;
            this.DateTime = DateTime.Now;
        }

        public TraceTypes TraceType { get; private set; }

        public string Application { get; private set; }

        public string Message { get; private set; }

        public DateTime DateTime { get; private set; }

        public override string ToString()
        {
            return string.Format("{0:yy/MM/dd HH:mm:ss} {1} [{2}]: {3}", this.DateTime, this.Application, this.TraceType, this.Message);
        }
    }
}
