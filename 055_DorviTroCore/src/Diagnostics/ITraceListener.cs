namespace DorviTro.Core.Diagnostics
{
    /// <summary>
    /// Receiver of the records written through <see cref="Trace"/>.
    /// </summary>
    public interface ITraceListener
    {
        void OnNewRecord(TraceRecord traceRecord);

        void Flush();
    }
}
