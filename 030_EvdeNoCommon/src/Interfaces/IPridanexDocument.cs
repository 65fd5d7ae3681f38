using System;
using System.IO;
using EvdeNo.Common.Enums;

namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Interface für Dokumente die aus der Datenbank geholt werden und über die Profile verlinkt sind.
    /// </summary>
    public interface IPridanexDocument
    {
        /// <summary>
        /// GUID des Dokuments.
        /// </summary>
        string Guid { get; set; }

        /// <summary>
        /// Typ des Dokuments
        /// </summary>
        PridanexDocumentType DocType { get; set; }

        /// <summary>
        /// Stream mit dem Dokument.
        /// </summary>
        Stream Document { get; set; }

        /// <summary>
        /// Name des Dokuments.
        /// </summary>
        string DocName { get; set; }

        /// <summary>
        /// Anmerkungen zum Dokument.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Zeitstempel des Dokuments.
        /// </summary>
        DateTime TimeStamp { get; set; }

        /// <summary>
        /// gibt an ob die Instanz valide ist (für DB-Übertragung geeignet)
        /// </summary>
        bool HasValidData { get; }
    }
}
