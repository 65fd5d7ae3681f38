/*
 * Requests a 22-byte interval event from the control board holding eleven temperature readings and
 * converts each with the same linear formula. Deserailize splits the payload into 16-bit words in
 * order and assigns them to fixed properties. The three thermocouples come first and the board
 * sensors last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class TemperatureStateEvent : BaseStateEventMessage
    {
        private readonly IFilter _irsFilter;
        private readonly IFilter _tc1Filter;
        private readonly IFilter _tc2Filter;
        private readonly IFilter _tc3Filter;
        #region Public Constructors

        public TemperatureStateEvent(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        public TemperatureStateEvent(bool enable)
            : base(CommunicationComponent.ControlBoard, 22, StateEventMode.Interval, 1000)
        {
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x2140;
        }

        #endregion Public Constructors

        #region Public Properties

        public float Irs { get; private set; }

        public float IrTop { get; private set; }

        public float Tc1 { get; private set; }

        public float Tc2 { get; private set; }

        public float Tc3 { get; private set; }

        public float TcBottomHeater { get; private set; }

        public float TcBottomHeaterBoard { get; private set; }

        public float TcControlBoardBoard { get; private set; }

        public float TcHotair { get; private set; }

        public float TcPreChamber { get; private set; }

        public float TcTopHeaterBoard { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // This event accepts any payload of at least 22 bytes; a shorter one leaves every
            // temperature at 0.
            if (PayloadLength < 22)
                return;
            // Each word is signed: raw 4371 gives 0.0, raw 5971 gives 100.0, and raw values above
            // 32767 are negative before the offset is applied.
            var values = new List<float>();
            var localData = Payload.ToArray();

            for (var index = 0; index < localData.Length; index++)
            {
                // Only even indices start a word, so values[k] comes from bytes 2k and 2k+1.
                if (index%2 == 0)
                    values.Add(
                        (BitConverter.ToInt16(localData, index) - 4371f)/
                        16f);
            }

            // Word order is Tc1, Tc2, Tc3, Irs, IrTop, hot air, pre-chamber, bottom heater, then
            // the control, top heater and bottom heater board sensors; words past the eleventh are
            // not assigned.
            Tc1 = values[0];
            Tc2 = values[1];
            Tc3 = values[2];
            Irs = values[3];
            IrTop = values[4];
            TcHotair = values[5];
            TcPreChamber = values[6];
            TcBottomHeater = values[7];
            TcControlBoardBoard = values[8];
            TcTopHeaterBoard = values[9];
            TcBottomHeaterBoard = values[10];
        }

        #endregion Protected Methods
    }
}
