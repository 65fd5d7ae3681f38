/*
 * Holds one heater configuration as a data contract: an id, a zone number, enable flags for two
 * top and three bottom heaters, boost levels for the bottom heaters, a control mode, fan speed and
 * balance.
 */
namespace LanreRia.DataObjects
{
    //----------------------------------------------------------------------------------------------
    // HeaterConfigDataObj
    //----------------------------------------------------------------------------------------------
    #region HeaterConfigDataObj
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LanreRia;

    [DataContract]
    public class HeaterConfigDataObj
    {
        #region Static Definitionen
        /// <summary>
        /// Control mode codes 0 to 2; nControlMode below starts at 1, the middle value.
        /// </summary>
        public const uint CONTROL_VALUE_WEAK = 0;
        public const uint CONTROL_VALUE_MIDDLE = 1;
        public const uint CONTROL_VALUE_STRONG = 2;

        /// <summary>
        /// Zone codes run from 0 to 3.
        /// </summary>
        public const uint ZONE_TIME1 = 0;
        public const uint ZONE_TIME2 = 1;
        public const uint ZONE_TIME3 = 2;
        public const uint ZONE_TIME4 = 3;
        #endregion
        #region Instanz Daten
        [DataMember]
        public uint nConfigID;

        [DataMember]
        public uint nZone;

        /// <summary>
        /// By default every heater is enabled, each boost and the fan speed start at 100, and
        /// balance starts at 50.
        /// </summary>
        [DataMember]
        public bool bTopHeater1Enable = true;

        [DataMember]
        public bool bTopHeater2Enable = true;

        [DataMember]
        public bool bBotHeater1Enable = true;

        [DataMember]
        public bool bBotHeater2Enable = true;

        [DataMember]
        public bool bBotHeater3Enable = true;

        [DataMember]
        public uint nBoostBotHeater1 = 100;

        [DataMember]
        public uint nBoostBotHeater2 = 100;

        [DataMember]
        public uint nBoostBotHeater3 = 100;

        [DataMember]
        public uint nControlMode = CONTROL_VALUE_MIDDLE;

        [DataMember]
        public uint nFanSpeed = 100;

        [DataMember]
        public uint nBalance = 50;

        #endregion
    }
    #endregion HeaterConfigDataObj
}
