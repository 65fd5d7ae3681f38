/*
 * Gives every message a ticket number from one counter shared by all instances and guarded by a
 * lock. Concurrent messages therefore get distinct numbers until the counter wraps.
 */
using System.Reflection;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Message
{
    /// <summary>
    ///     Base class of all messages
    /// </summary>
    public class BaseMessage
    {
        private static readonly object LatestTicketNumberSyncRoot = new object();
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Kept as a ushort, so ticket numbers stay within 0..65535 even though TicketNumber is a
        /// uint.
        /// </summary>
        private static ushort _latestTicketNumber;

        /// <summary>
        ///     Ticket number of message
        /// </summary>
        public uint TicketNumber { get; protected set; }

        /// <summary>
        ///     Set ticket number of message
        /// </summary>
        protected void SetTicketNumber()
        {
            // Increments from the last value, giving 1, 2, 3 and so on. After 65535 the next
            // number is 0, not 65536, so numbers repeat after a wrap.
            lock (LatestTicketNumberSyncRoot)
            {
                if (_latestTicketNumber < ushort.MaxValue)
                {
                    _latestTicketNumber++;
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Ticket number overflow, restart ticket numbers with 0");
                    }

                    _latestTicketNumber = 0;
                }

                TicketNumber = _latestTicketNumber;
            }
        }
    }
}
