using System;

namespace DorviTro.Core.Diagnostics
{
    /// <summary>
    /// Kinds of trace records. The values are flags, so listeners filter with masks such as All.
    /// </summary>
    [Flags]
    public enum TraceTypes
    {
        None = 0,
        Error = 0x01,
        Warning = 0x02,
        Info = 0x04,
        Debug = 0x08,
        Trace0 = 0x10,
        Trace1 = 0x20,
        Trace2 = 0x40,
        Trace3 = 0x80,
        All = Error | Warning | Info | Debug | Trace0 | Trace1 | Trace2 | Trace3
    }
}
