/*
 * Carries one bottom heater temperature reading as a raw integer and a converted float. Both are
 * set from within this assembly.
 */
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class GetTemperaturBottomHeater : PridanexCommand
    {
        #region Public Members

        public int Value { get; internal set; }

        public float Temperature { get; internal set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a copy holding the same raw and converted values.
        /// </summary>
        public override IPridanexCommand Clone()
        {
            return new GetTemperaturBottomHeater { Value = Value, Temperature = Temperature };
        }

        #endregion
    }
}
