/*
 * Holds thirteen document settings, mostly strings plus four integers, and a private version
 * number, and supports two serialization paths. As a data contract, the private _version field is
 * included because it carries DataMember. GetObjectData and the matching constructor instead write
 * and read named entries in a SerializationInfo, so the key strings in those two methods must stay
 * identical or reading back fails.
 */
namespace LanreRia.DataObjects
{
    using System;
    using System.Runtime.Serialization;
 
    [DataContract]
    [Serializable]
    public class DocSettings
    {
        /// <summary>
        /// Equals the number of public settings properties, thirteen; _version is not counted.
        /// </summary>
        public const int ItemCount = 13;
        private const int SerialVersion = 1;
        #region Properties
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public string FirmwareVersion { get; set; }
        [DataMember]
        public string OstrBusyTime { get; set; }
        [DataMember]
        public string IrBusyTime { get; set; }
        [DataMember]
        public string InteriorTemp { get; set; }
        [DataMember]
        public string DeviceId { get; set; }
        [DataMember]
        public string TrackingId { get; set; }
        [DataMember]
        public int AutoRecordStart { get; set; }
        [DataMember]
        public int AutoRecordStop { get; set; }
        [DataMember]
        public int TopCoolingType { get; set; }
        [DataMember]
        public int BotCoolingType { get; set; }
        [DataMember]
        public string DocName { get; set; }
        [DataMember]
        public string RecordDate { get; set; }

        /// <summary>
        /// Private, yet part of the data contract through DataMember; every new object starts at
        /// SerialVersion, which is 1.
        /// </summary>
        [DataMember]
        private int _version = SerialVersion;

        #endregion

        public DocSettings()
        {
        }

        /// <summary>
        /// Writes _version and each of the thirteen properties under a key equal to its name; null
        /// strings are stored as null entries.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_version", _version);
            info.AddValue("SerialNumber", SerialNumber);
            info.AddValue("FirmwareVersion", FirmwareVersion);
            info.AddValue("OstrBusyTime", OstrBusyTime);
            info.AddValue("IrBusyTime", IrBusyTime);
            info.AddValue("InteriorTemp", InteriorTemp);
            info.AddValue("DeviceId", DeviceId);
            info.AddValue("TrackingId", TrackingId);
            info.AddValue("AutoRecordStart", AutoRecordStart);
            info.AddValue("AutoRecordStop",AutoRecordStop);
            info.AddValue("TopCoolingType", TopCoolingType);
            info.AddValue("BotCoolingType", BotCoolingType);
            info.AddValue("DocName", DocName);
            info.AddValue("RecordDate", RecordDate);
        }

        /// <summary>
        /// Reads back every key that GetObjectData writes; SerializationInfo.GetValue throws
        /// SerializationException when a key is missing, so data lacking any of the fourteen keys
        /// cannot be read here.
        /// </summary>
        public DocSettings(SerializationInfo info, StreamingContext ctxt)
        {
            //Get the values from info and assign them to the appropriate properties
            _version = (int)info.GetValue("_version", typeof(int));
            SerialNumber = (string)info.GetValue("SerialNumber", typeof(string));
            FirmwareVersion = (string)info.GetValue("FirmwareVersion", typeof(string));
            OstrBusyTime = (string)info.GetValue("OstrBusyTime", typeof(string));
            IrBusyTime = (string)info.GetValue("IrBusyTime", typeof(string));
            InteriorTemp = (string)info.GetValue("InteriorTemp", typeof(string));
            DeviceId = (string)info.GetValue("DeviceId", typeof(string));
            TrackingId = (string)info.GetValue("TrackingId", typeof(string));
            AutoRecordStart = (int)info.GetValue("AutoRecordStart", typeof(int));
            AutoRecordStop = (int)info.GetValue("AutoRecordStop", typeof(int));
            TopCoolingType = (int)info.GetValue("TopCoolingType", typeof(int));
            BotCoolingType = (int)info.GetValue("BotCoolingType", typeof(int));
            DocName = (string)info.GetValue("DocName", typeof(string));
            RecordDate = (string)info.GetValue("RecordDate", typeof(string));
        }
    }
}
