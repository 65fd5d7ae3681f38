using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// EnforceReferenceDriveMessage reads or sets whether a reference drive is enforced
    /// </summary>
    public sealed class EnforceReferenceDriveMessage : BaseMotionControlMessage
    {
        private const string Command = ":enforce_ref";

        /// <summary>
        /// Query form: the reply carries the current setting.
        /// </summary>
        public EnforceReferenceDriveMessage(MotorType motor)
            : base(motor)
        {
            CommandType = Command;
            Content = CommandType;
        }

        public EnforceReferenceDriveMessage(MotorType motor, bool enforceReferenceDrive)
            : base(motor)
        {
            EnforceReferenceDrive = enforceReferenceDrive;
            CommandType = Command;
            // The bool is sent as 0 or 1, so true gives ":enforce_ref=1".
            Content = string.Format("{0}={1}", CommandType, Convert.ToInt16(EnforceReferenceDrive));
        }

        public EnforceReferenceDriveMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }
        /// <summary>
        /// If is True: the device will do reference drive by the next enable command 
        /// by False: the device will not do reference drive.
        /// </summary>
        public Boolean EnforceReferenceDrive { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Read back through a 16-bit integer: 0 is false and any other number is true.
                // Non-numeric content throws, and empty content leaves false.
                EnforceReferenceDrive = Convert.ToBoolean(Convert.ToInt16(Content));
            }
        }
    }
}
