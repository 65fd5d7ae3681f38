/*
 * Tells a motor to store its parameter set under an index, sending ">=<index>". A received message
 * only gets the base parsing.
 */
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    public sealed class ParameterSetSaveMessage : BaseMotionControlMessage
    {
        public ParameterSetSaveMessage(MotorType motor, int saveOnIndex)
            : base(motor)
        {
            CommandType = ">";
            // No range check is made, so any int, negative included, is written as it stands.
            Content = string.Format("{0}={1}", CommandType, saveOnIndex);
        }

        public ParameterSetSaveMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }
    }
}
