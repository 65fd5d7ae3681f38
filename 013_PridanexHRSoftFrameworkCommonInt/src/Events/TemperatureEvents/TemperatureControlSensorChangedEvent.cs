/*
 * An IPridanexEvent that records which control sensor changed, together with the current TC1, TC2,
 * TC3 and IR readings. GetSensorTemperature maps a PridanexSensorType to the matching reading, so
 * callers read one chosen sensor without switching themselves.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.TemperatureEvents
{
    public class TemperatureControlSensorChangedEvent : IPridanexEvent
    {
        #region Constructors

        /// <summary>
        /// The arguments come in the order tc1, tc2, ir, tc3, so IR sits before TC3.
        /// </summary>
        public TemperatureControlSensorChangedEvent(TemperatureSensorChangedType changedSensor, float tc1, float tc2, float ir, float tc3)
        {
            ChangedSensor = changedSensor;
            Tc1 = tc1;
            Tc2 = tc2;
            Ir = ir;
            Tc3 = tc3;
        }

        #endregion

        #region Properties

        public TemperatureSensorChangedType ChangedSensor { get; }
        public float Ir { get; }
        public float Tc1 { get; }
        public float Tc2 { get; }
        /// <summary>
        /// Unlike the other readings, Tc3 has a setter and can be changed after construction.
        /// </summary>
        public float Tc3 { get; set; }

        #endregion

        #region Methods

        public float GetSensorTemperature(PridanexSensorType sensor)
        {
            switch (sensor)
            {
                case PridanexSensorType.IRS:
                    return Ir;

                case PridanexSensorType.TC1:
                    return Tc1;

                case PridanexSensorType.TC2:
                    return Tc2;

                case PridanexSensorType.TC3:
                    return Tc3;

                // Any sensor other than IRS, TC1, TC2 or TC3 throws ArgumentOutOfRangeException
                // rather than returning a reading.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
