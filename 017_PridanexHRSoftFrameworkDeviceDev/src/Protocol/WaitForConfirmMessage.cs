using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Protocol
{
    /// <summary>
    ///     This class is used to wait for the direct response of the remote endpoint
    /// </summary>
    public sealed class WaitForConfirmMessage : BaseWaitForMessage
    {
        private const int ConfirmTimeout = 100;

        public WaitForConfirmMessage(IMessage message)
            : base(message)
        {
            Timeout = ConfirmTimeout;
            Timer.Interval = ConfirmTimeout;
        }

        public int Tries { get; set; }

        /// <summary>
        ///     Starts the timeout timer and increments the try counter
        /// </summary>
        public override void StartTimer()
        {
            // The timeout grows with each try: 100 ms first, 300 ms on the first resend, 600 ms on
            // the second. Tries counts the starts made so far.
            if (Tries == 1)
            {
                Timeout = 300;
                Timer.Interval = 300;
            }
            else if (Tries == 2)
            {
                Timeout = 600;
                Timer.Interval = 600;
            }

            base.StartTimer();
            Tries++;
        }

        /// <summary>
        /// Stops the timer directly rather than through StopTimer, which would block the restart.
        /// </summary>
        public void RestartTimer()
        {
            Timer.Stop();
            StartTimer();
        }
    }
}
