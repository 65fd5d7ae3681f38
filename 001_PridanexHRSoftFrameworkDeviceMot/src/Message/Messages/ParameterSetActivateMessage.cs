/*
 * Selects which stored parameter set a motor uses next, sending "|=<index>". There is no query
 * form, and a received message only gets the base parsing.
 */
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// ParameterSetActivateMessage sets the index of the next parameter set
    /// </summary>
    public sealed class ParameterSetActivateMessage : BaseMotionControlMessage
    {
        public ParameterSetActivateMessage(MotorType motor, byte index)
            : base(motor)
        {
            CommandType = "|";
            // The index is a byte, so only 0 to 255 can be sent, e.g. 3 gives "|=3".
            Content = string.Format("{0}={1}", CommandType, index);
        }

        public ParameterSetActivateMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }
    }
}
