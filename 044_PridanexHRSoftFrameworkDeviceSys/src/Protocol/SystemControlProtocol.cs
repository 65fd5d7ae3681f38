/*
 * Turns received bytes into system-control replies and matches them to pending requests by ticket
 * number. DataReceived appends to the shared UnprocessedData buffer under a lock, and
 * HandleMessages cuts complete frames out of it and processes each on its own long-running task. A
 * frame of ConfirmMessage length ends the confirm wait and starts the done timeout. A longer frame
 * is raised as a state event if its ticket is registered, and otherwise completes that ticket's
 * WaitForDoneMessage. Done frames are acknowledged back to the sender, including ones no request
 * is waiting for.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Protocol;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Protocol
{
	public class SystemControlProtocol : BaseProtocol
	{
		public SystemControlProtocol(IConnection connection) : base(connection) => RegisteredStateEvents = new ConcurrentDictionary<uint, Type>();

		/// <summary>
		/// Maps a ticket number to the state event message type built for frames with that ticket;
		/// concurrent because the per-message tasks read it.
		/// </summary>
		internal ConcurrentDictionary<uint, Type> RegisteredStateEvents { get; }

		public void Dispose() => CancellationTokenSource.Cancel();

		protected override void DataReceived(object sender, List<byte> data)
		{
			lock (UnprocessedData)
			{
				UnprocessedData.AddRange(data);
			}

			HandleMessages();
		}

		protected override void HandleExceptions(WaitForConfirmMessage waitForConfirm, WaitForDoneMessage waitForDoneMessage)
		{
			base.HandleExceptions(waitForConfirm, waitForDoneMessage);
			// Only data messages carry the function code and register address needed for the error
			// check below.
			if (!(waitForConfirm.Message is ISystemControlDataMessage dataMessage))
			{
				throw new InvalidCastException($"Unable to cast Message from type '{waitForConfirm.Message.GetType()}' to {typeof(ISystemControlDataMessage)}");
			}

			if (dataMessage.FunctionCode == FunctionCode.ErrorRead
				|| dataMessage.FunctionCode == FunctionCode.ErrorWrite
				|| dataMessage.FunctionCode == FunctionCode.ErrorState)
			{
				// Enum.TryParse accepts the decimal text of a number, so the error type carries
				// the register address's numeric value.
				Enum.TryParse(dataMessage.RegisterAddress.ToString(), out DeviceSystemControlErrorType errorType);
				throw new SystemControlException(errorType, dataMessage);
			}
		}

		protected override void HandleMessages()
		{
			// Marks that new data arrived. If another thread holds the semaphore, it sees this
			// flag after releasing and drains again, so the non-blocking Wait(0) leaves no data
			// unprocessed.
			Interlocked.Exchange(ref _handleMessagesPending, 1);
			if (!_handleMessageSemaphor.Wait(0))
			{
				return;
			}

			try
			{
				Interlocked.Exchange(ref _handleMessagesPending, 0);
				bool hasUnprocessedData;
				lock (UnprocessedData)
				{
					hasUnprocessedData = UnprocessedData.Any();
				}

				while (hasUnprocessedData)
				{
					List<byte> message;
					lock (UnprocessedData)
					{
						message = _messageParser.ParseMessageFromStream(UnprocessedData);
					}

					// Null means no complete frame is buffered yet; the partial bytes stay in the
					// buffer for the next call.
					if (message == null)
					{
						break;
					}

					// handle each received message in its own thread to avoid deadlock
					var t = Task.Factory.StartNew(() => ProcessMessage(message), TaskCreationOptions.LongRunning);
					t.ContinueWith(t1 =>
					{
						if (Logger.IsErrorEnabled)
						{
							Logger.Error("Error during handle system control message", t1.Exception);
						}
					}, TaskContinuationOptions.OnlyOnFaulted);

					lock (UnprocessedData)
					{
						hasUnprocessedData = UnprocessedData.Any();
					}
				}
			}
			finally
			{
				_handleMessageSemaphor.Release();
			}

			// Data that arrived while this pass held the semaphore is handled here instead of
			// waiting for the next receive.
			if (Volatile.Read(ref _handleMessagesPending) == 1)
			{
				HandleMessages();
			}
		}

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private readonly SemaphoreSlim _handleMessageSemaphor = new SemaphoreSlim(1, 1);
		private int _handleMessagesPending;
		private readonly SystemControlMessageParser _messageParser = new SystemControlMessageParser(9, 2);

		private void CreateDoneMessage(uint ticketNumber, WaitForDoneMessage waitForDoneMessage, byte[] messageBytes)
		{
			Type messageType = waitForDoneMessage.Message.GetType();
			try
			{
				// The reply is parsed with the request's own type, which needs a constructor
				// taking byte[]. If creation fails, the catch still signals DoneReceived so the
				// waiter is released.
				var doneMessage = Activator.CreateInstance(messageType, messageBytes) as ISystemControlDataMessage;

				if (doneMessage != null)
				{
					if (doneMessage.FunctionCode == FunctionCode.ErrorRead
						|| doneMessage.FunctionCode == FunctionCode.ErrorWrite
						|| doneMessage.FunctionCode == FunctionCode.ErrorState)
					{
						// An error reply is still acknowledged and returned as ResultMessage, with
						// the exception carried alongside.
						var errorCode = doneMessage.RegisterAddress;
						waitForDoneMessage.Exception = new SystemControlException($"Received error message from device: {(DeviceSystemControlErrorType)errorCode}!", (DeviceSystemControlErrorType)errorCode, doneMessage);
					}
				}

				if (doneMessage != null)
				{
					SendBackAcknowledgeAsync(ticketNumber, doneMessage.SourceAddress);
				}

				waitForDoneMessage.ResultMessage = doneMessage;
				waitForDoneMessage.DoneReceived.Set();
			}
			catch (Exception exception)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("Error during creating done message", exception);
				}

				waitForDoneMessage.Exception = exception;
				waitForDoneMessage.DoneReceived.Set();
			}
		}

		private WaitForDoneMessage GetWaitForDone(uint ticketNumber, byte[] messageBytes)
		{
			// A done frame nobody waits for, e.g. after a timeout, is still acknowledged; the
			// frame is parsed as a ConfirmMessage to find its sender.
			if (!WaitForDoneMessages.TryRemove(ticketNumber, out WaitForDoneMessage waitForDoneMessage))
			{
				var ackMessage = new ConfirmMessage(messageBytes);
				SendBackAcknowledgeAsync(ticketNumber, ackMessage.SourceAddress);
			}

			// A done reply can arrive before or without its confirm, so any pending confirm wait
			// for the ticket is ended too.
			if (WaitForConfirmMessages.ContainsKey(ticketNumber))
			{
				WaitForConfirmMessages.TryRemove(ticketNumber, out WaitForConfirmMessage waitForConfirmMessageAwaiter);
				waitForConfirmMessageAwaiter?.StopTimer();
			}

			waitForDoneMessage?.StopTimer();
			return waitForDoneMessage;
		}

		private void ProcessConfirmMessage(List<byte> messageBytes)
		{
			var confirmMessage = new ConfirmMessage(messageBytes.ToArray());
			if (!WaitForConfirmMessages.ContainsKey(confirmMessage.TicketNumber))
			{
				return;
			}

			WaitForConfirmMessages.TryRemove(confirmMessage.TicketNumber, out WaitForConfirmMessage waitForConfirmMessage);
			waitForConfirmMessage?.StopTimer();
			StartDoneTimeoutTimer(confirmMessage.TicketNumber);
		}

		private void ProcessDoneMessage(byte[] messageBytes)
		{
			var ticketNumber = BitConverter.ToUInt32(messageBytes.ToArray(), 3);
			WaitForDoneMessage waitForDoneMessage = null;

			try
			{
				if (ProcessStateEventMessage(ticketNumber, messageBytes))
				{
					return;
				}
			}
			catch (SystemControlException e)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Error during process done message", e);
				}
			}

			// If state event handling threw, the error is only logged and the frame falls through
			// to normal done handling.
			waitForDoneMessage = GetWaitForDone(ticketNumber, messageBytes);

			if (waitForDoneMessage == null)
			{
				return;
			}

			CreateDoneMessage(ticketNumber, waitForDoneMessage, messageBytes);
		}

		private void ProcessMessage(List<byte> messageBytes)
		{
			if (messageBytes.Count == ConfirmMessage.MessageLength)
			{
				ProcessConfirmMessage(messageBytes);
			}
			else
			{
				ProcessDoneMessage(messageBytes.ToArray());
			}
		}

		private bool ProcessStateEventMessage(uint ticketNumber, byte[] messageBytes)
		{
			// Registrations are looked up but not removed, so every later frame with the same
			// ticket is raised as a state event again.
			if (!RegisteredStateEvents.TryGetValue(ticketNumber, out Type type))
			{
				return false;
			}

			var stateEventMessage = Activator.CreateInstance(type, messageBytes) as BaseStateEventMessage;

			// These two register addresses raise a SystemControlException with the address as the
			// error type instead of an event.
			if (stateEventMessage.RegisterAddress == 0xAF || stateEventMessage.RegisterAddress == 0xBF)
			{
				throw new SystemControlException((DeviceSystemControlErrorType)stateEventMessage.RegisterAddress, stateEventMessage);
			}

			StateEventReceivedEvent?.BeginInvoke(this, stateEventMessage, null, null);
			return true;
		}

		// sends confirmation to already received done messages
		private void SendBackAcknowledgeAsync(uint ticketNumber, CommunicationComponent destinationAddress)
		{
			var acknowledgeMessage = new AcknowledgeMessage(ticketNumber, destinationAddress);
			// Blocks until the send finishes; this runs on the per-message task, not on the
			// receive path.
			Connection.SendAsync(acknowledgeMessage.Data.ToArray()).Wait();

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Send acknowledge. TicketNumber: '{ticketNumber}'");
			}
		}

		public EventHandler<BaseStateEventMessage> StateEventReceivedEvent;
	}
}
