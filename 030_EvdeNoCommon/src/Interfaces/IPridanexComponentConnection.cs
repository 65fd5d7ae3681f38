/*
 * A two-sided link to a component: StartClient starts a client and StartListener starts a
 * listener, whose state is reported by ListenerState and ListenerStateChanged. Send takes the
 * command bytes and the confirm bytes expected back, and events report data sent and received,
 * confirms, and clients connecting or disconnecting.
 */
using System;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;

namespace EvdeNo.Common.Interfaces
{
  public interface IPridanexComponentConnection
  {
    bool Initialized { get; }
    bool SendBackConfirm { get; set; }
    bool WaitForConfirm { get; set; }
    PridanexComponentConnectionListenerStateType ListenerState { get; }
    /// <summary>
    /// Typed as Enum so it can hold a value from any error enum, such as ConnectionErrorType.
    /// </summary>
    Enum Error { get; }
    bool HasError { get; }

    bool Init();
    bool StartClient();
    void StopClient();
    bool StartListener();
    void StopListener();
    bool Send(byte[] commandBytes, byte[] confirmBytes);

    event EventHandler<PridanexErrorEventArgs> ErrorOccurred;
    event EventHandler<DataTransmissionEventArgs> DataReceived;
    event EventHandler<DataTransmissionEventArgs> DataSent;
    event EventHandler<AskForConfirmBytesEventArgs> AskForConfirmBytes;
    event EventHandler ClientConnected;
    event EventHandler ClientDisconnected;
    event EventHandler<DataTransmissionEventArgs> ConfirmDataReceived;
    event EventHandler ListenerStateChanged;
  }
}
