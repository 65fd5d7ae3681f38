using System;
using System.IO;
using System.Text.RegularExpressions;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// ShowParameterSetMessage returns all values from specific Parameterset
    /// </summary>
    public sealed class ParameterSetShowMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// A negative index, the default, sends bare "Z|". Otherwise the index is appended, so set
        /// 2 gives "Z|=2".
        /// </summary>
        public ParameterSetShowMessage(MotorType motor, int parameterSetIndex = -1)
            : base(motor)
        {
            CommandType = "Z|";
            if (parameterSetIndex < 0)
            {
                Content = string.Format("{0}", CommandType);
                return;
            }
            Content = string.Format("{0}={1}", CommandType, parameterSetIndex);
        }

        public ParameterSetShowMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Actual device setting, with all parameterset and so on.
        /// </summary>
        public ParameterSet Parameter { get; } = new ParameterSet();

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            if (string.IsNullOrWhiteSpace(Content))
            {
                return;
            }

            // The reply must have exactly 11 comma-separated fields in the fixed order below. Any
            // other count throws.
            var parameterSetList = Content.Split(',');
            if (parameterSetList.Length != 11)
            {
                throw new InvalidDataException("Count of Pironex ParameterSet is wrong");
            }
           
            // The casts to the enum and to uint do not check range.
            Parameter.PositioningMode = (PositioningMode)GetValue(parameterSetList[0]);
            Parameter.TargetPosition = GetValue(parameterSetList[1]);
            Parameter.MaxSpeed = (uint)GetValue(parameterSetList[2]);
            Parameter.MinSpeed = (uint)GetValue(parameterSetList[3]);
            Parameter.Acceleration = (uint)GetValue(parameterSetList[4]);
            Parameter.AccelerationJerk = (uint)GetValue(parameterSetList[5]);
            Parameter.Deceleration = (uint)GetValue(parameterSetList[6]);
            Parameter.DecelerationJerk = (uint)GetValue(parameterSetList[7]);
            Parameter.QuickStopDeceleration = (uint)GetValue(parameterSetList[8]);
            Parameter.QuickStopDecelerationJerk = (uint)GetValue(parameterSetList[9]);
            // The last field gives 0 as false and any other number as true.
            Parameter.DirectionOfRotationClockwise = Convert.ToBoolean(GetValue(parameterSetList[10]));
        }

        /// <summary>
        /// Takes the first run of digits in a field, with a directly preceding minus sign, so "x12y"
        /// gives 12 and "x-12y" gives -12. An empty field, or one
        /// without digits, gives 0. More digits than an int holds make Convert throw.
        /// </summary>
        private int GetValue(string stringValue)
        {
            if (string.IsNullOrWhiteSpace(stringValue))
                return 0;

            var match = Regex.Match(stringValue, "-?[0-9]{1,}");
            return match.Success ? Convert.ToInt32(match.Value) : 0;
        }
    }
}
