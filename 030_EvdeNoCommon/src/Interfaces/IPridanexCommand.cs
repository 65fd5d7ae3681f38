/*
 * A command sent over an IPridanexComponentConnection with an IProtocol. It carries parameters, a
 * timeout, an option to wait for done, a running state, a success flag and a result. Clone gives a
 * separate instance, and failures raise ErrorOccurred.
 */
using System;
using System.Collections.Generic;
using EvdeNo.Common.Events;

namespace EvdeNo.Common.Interfaces
{
  public interface IPridanexCommand
  {
    string Name { get; }
    List<Object> Parameters { get; }
    IPridanexComponentConnection Connection { get; set; }
    IProtocol Protocol { get; set; }
    bool IsRunning { get; }
    bool WasSuccesful { get; }
    int TimeOutSeconds { get; set; }
    bool WaitForDone { get; set; }
    Object Result { get; }

    event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

    bool SendCommand();
    bool SendCommandAndWaitForResult();

    IPridanexCommand Clone();
  }
}
