/*
 * Contract for a communication protocol: Create builds a protocol for one command, the instance
 * exposes the command, confirm and received bytes, GetNextDataPackage reads a data package from a
 * byte stream, and errors are reported as enum values.
 */
using System;
using System.Collections.Generic;
using EvdeNo.Common.Events;

namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Interface für das Kommunikationsprotokoll.
    /// </summary>
    public interface IProtocol
    {
        int TicketNumber { get; set; }

        string XmlMessage { get; set; }

        byte[] CommandBytes { get; }

        byte[] ConfirmBytes { get; }

        byte[] ReceiveBytes { get; set; }

        bool UseTicketNumber { get; set; }

        bool HasError { get; }

        /// <summary>
        /// Typed as the base Enum, so any enumeration can serve as an error code; OnErrorOccurred
        /// takes the same type.
        /// </summary>
        Enum Error { get; }

        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        void OnErrorOccurred(Enum errorType);

        IDataPackage GetNextDataPackage(byte[] byteStream);

        IProtocol Clone();

        IProtocol Create(IPridanexCommand command);

        object GetResult(IPridanexCommand command);

        bool SetParameters(IPridanexCommand command, List<object> values);
    }
}
