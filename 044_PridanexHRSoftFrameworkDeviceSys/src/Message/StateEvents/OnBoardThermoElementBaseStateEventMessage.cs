/*
 * Acts as the shared base for the on-board thermo element events. Derived classes choose only the
 * board. This class fixes the register, the two-byte interval subscription and the conversion of
 * the raw reading into a temperature. The byte constructor parses a received event into
 * Temperature.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public abstract class OnBoardThermoElementBaseStateEventMessage
        : BaseStateEventMessage
    {
        #region Public Constructors

        public OnBoardThermoElementBaseStateEventMessage(bool enable, CommunicationComponent board)
            : base(board, 2, StateEventMode.Interval, 1000)
        {
            // Mode is replaced after the base call, so a disabled event keeps the same board and
            // register.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4B40;
        }

        public OnBoardThermoElementBaseStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        ///     Gets the temperatur in degrees C.
        /// </summary>
        /// <value>
        ///     The temperatur.
        /// </value>
        public float Temperature { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Any payload other than two bytes leaves Temperature at 0.
            if (PayloadLength != 2 || Payload == null)
                return;
            var payloadValue = BitConverter.ToUInt16(Payload.ToArray(), 0);
            // The unsigned raw value minus 4371 is divided by 16 as a float: raw 4771 gives 25.0,
            // raw 4371 gives 0.0, and anything below 4371 gives a negative result.
            Temperature = (payloadValue - 4371) / 16f;
        }

        #endregion Protected Methods
    }
}
