/*
 * Holds thirteen device and recording values, most of them strings, plus a private version number,
 * and supports two serialization paths. The DataContract attributes mark the properties and
 * _version for data-contract serializers, while GetObjectData and the SerializationInfo
 * constructor write and read the same values by key. The keys in both methods must stay identical,
 * because the constructor looks each one up by name and casts it to the type it expects.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace EvdeNo.Common.FromLanreRia
{
    [Serializable]
    [DataContract]
    public class DocSettings
    {
        /// <summary>
        /// Matches the number of public data properties below; the private _version is not counted.
        /// </summary>
        public const int ItemCount = 13;
        private const int SerialVersion = 1;
        #region serioalized members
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
        /// New instances start at SerialVersion, while instances rebuilt from a SerializationInfo
        /// take whatever version number was stored.
        /// </summary>
        [DataMember]
        int _version = SerialVersion;

        #endregion

        public DocSettings() {
            
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Ints are stored boxed and string properties may be stored as null; every key written
            // here is read back by the constructor below.
            info.AddValue("_version", _version);
            info.AddValue("SerialNumber", SerialNumber);
            info.AddValue("FirmwareVersion", FirmwareVersion);
            info.AddValue("OstrBusyTime", OstrBusyTime);
            info.AddValue("IrBusyTime", IrBusyTime);
            info.AddValue("InteriorTemp", InteriorTemp);
            info.AddValue("DeviceId", DeviceId);
            info.AddValue("TrackingId", TrackingId);
            info.AddValue("AutoRecordStart", AutoRecordStart);
            info.AddValue("AutoRecordStop", AutoRecordStop);
            info.AddValue("TopCoolingType", TopCoolingType);
            info.AddValue("BotCoolingType", BotCoolingType);
            info.AddValue("DocName", DocName);
            info.AddValue("RecordDate", RecordDate);
        }

        public DocSettings(SerializationInfo info, StreamingContext ctxt) {
            // GetValue throws a SerializationException when a key is absent, so data missing any
            // one of these fourteen keys cannot be read; no default values are applied here.
            _version = (int)info.GetValue("_version", typeof(int));
            this.SerialNumber = (string)info.GetValue("SerialNumber", typeof(string));
            this.FirmwareVersion = (string)info.GetValue("FirmwareVersion", typeof(string));
            this.OstrBusyTime = (string)info.GetValue("OstrBusyTime", typeof(string));
            this.IrBusyTime = (string)info.GetValue("IrBusyTime", typeof(string));
            this.InteriorTemp = (string)info.GetValue("InteriorTemp", typeof(string));
            this.DeviceId = (string)info.GetValue("DeviceId", typeof(string));
            this.TrackingId = (string)info.GetValue("TrackingId", typeof(string));
            this.AutoRecordStart = (int)info.GetValue("AutoRecordStart", typeof(int));
            this.AutoRecordStop = (int)info.GetValue("AutoRecordStop", typeof(int));
            this.TopCoolingType = (int)info.GetValue("TopCoolingType", typeof(int));
            this.BotCoolingType = (int)info.GetValue("BotCoolingType", typeof(int));
            this.DocName = (string)info.GetValue("DocName", typeof(string));
            this.RecordDate = (string)info.GetValue("RecordDate", typeof(string));

        }
    }
}
