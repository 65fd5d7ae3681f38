/*
 * An IPridanexEvent snapshot of the heater outputs, fan rotation and four thermocouple readings,
 * all fixed at construction and read-only after that.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.TemperatureEvents
{
    public class TemperatureSatelliteChangedEvent : IPridanexEvent
    {
        #region Constructors

        /// <summary>
        /// The parameter order differs from the property grouping: tcIrTop comes before
        /// tcPreChamber, and the last argument fills TCUSTR. All but fanRotation are floats, so
        /// positional arguments given in the wrong order would swap readings without a compile
        /// error.
        /// </summary>
        public TemperatureSatelliteChangedEvent(float bottomCenterOutput, float bottomLeftOutput, float bottomRightOutput, float hotAirOutput, float irEmitterOutput, int fanRotation, float tcIrTop, float tcPreChamber, float tcHotAir, float tcustr)
        {
            BottomCenterOutput = bottomCenterOutput;
            BottomLeftOutput = bottomLeftOutput;
            BottomRightOutput = bottomRightOutput;
            HotAirOutput = hotAirOutput;
            IrEmitterOutput = irEmitterOutput;
            FanRotation = fanRotation;
            TcPreChamber = tcPreChamber;
            TcIrTop = tcIrTop;
            TcHotAir = tcHotAir;
            TCUSTR = tcustr;
        }

        #endregion

        #region Properties

        public float BottomCenterOutput { get; }
        
        public float BottomLeftOutput { get; }
        
        public float BottomRightOutput { get; }
        
        /// <summary>
        /// FanRotation is the only int here; every other value is a float.
        /// </summary>
        public int FanRotation { get; }
        
        public float HotAirOutput { get; }
        
        public float IrEmitterOutput { get; }
        
        public float TcHotAir { get; }

        public float TcIrTop { get; }

        public float TcPreChamber { get; }

        /// <summary>
        /// Keeps the parameter's spelling; PridanexChartType uses the same TCUSTR name.
        /// </summary>
        public float TCUSTR { get; }

        #endregion
    }
}
