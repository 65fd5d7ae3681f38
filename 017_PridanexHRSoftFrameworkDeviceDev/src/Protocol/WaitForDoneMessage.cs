/*
 * Waits for a message's final reply, using the message's own Timeout as the timer interval.
 * Setting DoneReceived releases the sender, and ResultMessage holds the reply or null.
 */
using System.Threading;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Protocol
{
    public sealed class WaitForDoneMessage : BaseWaitForMessage
    {
        public ManualResetEventSlim DoneReceived = new ManualResetEventSlim();

        public WaitForDoneMessage(IMessage message)
            : base(message)
        {
            Timer.Interval = message.Timeout;
            Timeout = message.Timeout;
        }

        public IMessage ResultMessage { get; set; }
    }
}
