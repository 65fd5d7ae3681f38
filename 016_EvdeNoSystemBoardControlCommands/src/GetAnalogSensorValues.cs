/*
 * Holds one analog reading as raw integer Values, converted SensorValues and a Time, and exposes
 * the fifth converted value as the force sensor reading. SetResultValues hands the command to the
 * protocol and then publishes Values as Result.
 */
using System.Collections.Generic;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetAnalogSensorValues : PridanexCommand
    {
        public float Time { get; protected internal set; }
        public List<int> Values { get; private set; }
        public List<float> SensorValues { get; private set; }

        public float ForceSensorValue
        {
            get
            {
                // Returns 0 instead of throwing when fewer than five converted values are present.
                if (SensorValues.Count > 4)
                {
                    return SensorValues[4];
                }

                return 0;
            }
        }

        public GetAnalogSensorValues()
        {
            SensorValues = new List<float>();
            Values = new List<int>();
        }

        protected override void SetResultValues()
        {
            Protocol.GetResult(this);

            // Result refers to the Values list itself, so later changes to Values show through
            // Result.
            Result = Values;
        }

        public override IPridanexCommand Clone()
        {
            // Copies Time and the contents of both lists, so the clone's lists change
            // independently of this one's.
            var cmd = new GetAnalogSensorValues 
                { 
                    Time = Time
                };
            cmd.SensorValues.AddRange(SensorValues);
            cmd.Values.AddRange(Values);
            return cmd;
        }

    }
}
