/*
 * Subscribes to and decodes a one-byte control-board state event that packs eight on/off actuator
 * states into a bit field. The bool constructor builds the subscription command, reported on
 * change, or a disabled one when enable is false. The byte constructor parses an incoming event
 * into the flag properties.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class ActorStateEventMessage
        : BaseStateEventMessage
    {
        #region Public Constructors

        public ActorStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 1, StateEventMode.OnChange, 1000)
        {
            // Overrides the mode chosen in the base call, so the same board, length and register
            // can describe a switched-off event.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4A98;
        }

        public ActorStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public bool LaserActive { get; private set; }

        public bool MagnetAllowed { get; private set; }

        public bool MotorEnable1 { get; private set; }

        public bool MotorEnable2 { get; private set; }

        public bool MotorEnable3 { get; private set; }

        public bool MotorEnable4 { get; private set; }

        public bool VacuumActive { get; private set; }

        public bool VacuumValveOpen { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Any payload other than exactly one byte leaves every flag false.
            if (PayloadLength != 1 || Payload == null)
                return;

            // First is the only byte, because the check above guarantees a length of one.
            var payload = Payload.First();

            // Bit 0 is the laser, bits 1 to 4 are motors 1 to 4, bit 5 the vacuum valve, bit 6
            // vacuum and bit 7 the magnet; payload 0x41 sets only LaserActive and VacuumActive.
            LaserActive = Convert.ToBoolean(payload & 1);
            MotorEnable1 = Convert.ToBoolean(payload & 2);
            MotorEnable2 = Convert.ToBoolean(payload & 4);
            MotorEnable3 = Convert.ToBoolean(payload & 8);
            MotorEnable4 = Convert.ToBoolean(payload & 16);
            VacuumValveOpen = Convert.ToBoolean(payload & 32);
            VacuumActive = Convert.ToBoolean(payload & 64);
            MagnetAllowed = Convert.ToBoolean(payload & 128);
        }

        #endregion Protected Methods
    }
}
