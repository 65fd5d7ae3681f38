namespace EvdeNo.Common
{
    using System;
    using System.Runtime.Serialization;

    using EvdeNo.Common.Interfaces;

    /// <summary>
    /// Simple implementation of <see cref="IPridanexDocumentSettings"/> interface.
    /// </summary>
    [Serializable, DataContract]
    public class PridanexDocumentSettings : IPridanexDocumentSettings
    {
        #region public members

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>The firmware version.</value>
        [DataMember]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the ostracizes busy time.
        /// </summary>
        /// <value>The ostracizes busy time.</value>
        [DataMember]
        public string OstrBusyTime { get; set; }

        /// <summary>
        /// Gets or sets the infrared busy time.
        /// </summary>
        /// <value>The infrared busy time.</value>
        [DataMember]
        public string IrBusyTime { get; set; }

        /// <summary>
        /// Gets or sets the interior temp.
        /// </summary>
        /// <value>The interior temp.</value>
        [DataMember]
        public string InteriorTemp { get; set; }

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>The device id.</value>
        [DataMember]
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the tracking id.
        /// </summary>
        /// <value>The tracking id.</value>
        [DataMember]
        public string TrackingId { get; set; }

        /// <summary>
        /// Gets or sets the automatic record start.
        /// </summary>
        /// <value>The automatic record start.</value>
        [DataMember]
        public int AutoRecordStart { get; set; }

        /// <summary>
        /// Gets or sets the automatic record stop.
        /// </summary>
        /// <value>The automatic record stop.</value>
        [DataMember]
        public int AutoRecordStop { get; set; }

        /// <summary>
        /// Gets or sets the type of the top cooling.
        /// </summary>
        /// <value>The type of the top cooling.</value>
        [DataMember]
        public int TopCoolingType { get; set; }

        /// <summary>
        /// Gets or sets the type of the bot cooling.
        /// </summary>
        /// <value>The type of the bot cooling.</value>
        [DataMember]
        public int BotCoolingType { get; set; }

        /// <summary>
        /// Gets or sets the name of the doc.
        /// </summary>
        /// <value>The name of the doc.</value>
        [DataMember]
        public string DocName { get; set; }

        /// <summary>
        /// Gets or sets the record date.
        /// </summary>
        /// <value>The record date.</value>
        [DataMember]
        public string RecordDate { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IPridanexDocumentSettings"/> is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool HasValidData
        {
            get
            {
                // Only DocName decides validity; every other value may be empty.
                return !string.IsNullOrEmpty(this.DocName);
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns null when DocName is not set.
            return this.DocName;
        }

        #endregion public members

        #region serialization memebers

        /// <summary>
        /// Serialize current instance.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These key strings are the names stored with the data and must match the ones read in
            // the serialization constructor. Renaming a property without keeping its key leaves
            // data written earlier unreadable.
            info.AddValue("_version", this._version);
            info.AddValue("SerialNumber", this.SerialNumber);
            info.AddValue("FirmwareVersion", this.FirmwareVersion);
            info.AddValue("OstrBusyTime", this.OstrBusyTime);
            info.AddValue("IrBusyTime", this.IrBusyTime);
            info.AddValue("InteriorTemp", this.InteriorTemp);
            info.AddValue("DeviceId", this.DeviceId);
            info.AddValue("TrackingId", this.TrackingId);
            info.AddValue("AutoRecordStart", this.AutoRecordStart);
            info.AddValue("AutoRecordStop", this.AutoRecordStop);
            info.AddValue("TopCoolingType", this.TopCoolingType);
            info.AddValue("BotCoolingType", this.BotCoolingType);
            info.AddValue("DocName", this.DocName);
            info.AddValue("RecordDate", this.RecordDate);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexDocumentSettings"/> class.
        /// </summary>
        public PridanexDocumentSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexDocumentSettings"/> class from serialized data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="ctxt">The CTXT.</param>
        public PridanexDocumentSettings(SerializationInfo info, StreamingContext ctxt)
        {
            // Every key is read without a check, and SerializationInfo.GetValue throws when a key
            // is absent, so data missing any one of these fails to load. The stored version
            // replaces the SERIAL_VERSION set by the field initializer.
            this._version = (int)info.GetValue("_version", typeof(int));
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

        /// <summary>The current serializable version number</summary>
        [DataMember]
        private int _version = SERIAL_VERSION;

        /// <summary>Actual serial version number.</summary>
        private const int SERIAL_VERSION = 1;

        #endregion serialization memebers
    }
}
