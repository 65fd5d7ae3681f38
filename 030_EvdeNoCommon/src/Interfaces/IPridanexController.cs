/*
 * Contract for a device controller: it holds a component connection and a protocol, Init,
 * StartConnection, StopConnection and Execute each return a bool, and errors and debug information
 * are raised as events.
 */
using System;
using EvdeNo.Common.Events;

namespace EvdeNo.Common.Interfaces
{
    public interface IPridanexController
    {
        IPridanexComponentConnection Connection { get; set; }

        IProtocol Protocol { get; }

        bool Connected { get; }

        bool Initialized { get; }

        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        event EventHandler<PridanexDebugInfoEventArgs> DebugInfoReached;

        bool Init();

        bool StartConnection();

        bool StopConnection();

        bool Execute(IPridanexCommand command);

        string FirmwareVersionNumber { get; }
    }
}
