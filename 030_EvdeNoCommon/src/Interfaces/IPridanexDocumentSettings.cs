using System;
using System.Runtime.Serialization;

namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Interface für IDocumentSettings.
    /// </summary>
    public interface IPridanexDocumentSettings
    {
        /// <summary>
        /// Seriennummer.
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Firmware-Version.
        /// </summary>
        string FirmwareVersion { get; set; }

        /// <summary>
        /// OSTR-Laufzeit.
        /// </summary>
        string OstrBusyTime { get; set; }

        /// <summary>
        /// IR-Laufzeit.
        /// </summary>
        string IrBusyTime { get; set; }

        /// <summary>
        /// Innentemperatur.
        /// </summary>
        string InteriorTemp { get; set; }

        /// <summary>
        /// Id der Loggingdevice.
        /// </summary>
        string DeviceId { get; set; }

        /// <summary>
        /// Genutzter Messkanal.
        /// </summary>
        string TrackingId { get; set; }

        /// <summary>
        /// Start des AutoRecords.
        /// </summary>
        int AutoRecordStart { get; set; }

        /// <summary>
        /// Stop des AutoRecords.
        /// </summary>
        int AutoRecordStop { get; set; }

        /// <summary>
        /// Type der oberen Kühlung.
        /// </summary>
        int TopCoolingType { get; set; }

        /// <summary>
        /// Type der unteren Kühlung.
        /// </summary>
        int BotCoolingType { get; set; }

        /// <summary>
        /// Name des Dokuments.
        /// </summary>
        string DocName { get; set; }

        /// <summary>
        /// Datum der Aufzeichnung.
        /// </summary>
        string RecordDate { get; set; }

        /// <summary>
        /// gibt an ob die Instanz valide ist (für DB-Übertragung geeignet)
        /// </summary>
        bool HasValidData { get; }

        /// <summary>
        /// Schreibt die Daten der Instanz für die Serialisierung.
        /// </summary>
        void GetObjectData(SerializationInfo info, StreamingContext context);
    }
}
