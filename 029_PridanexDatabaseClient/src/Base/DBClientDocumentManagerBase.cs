// ReSharper disable InconsistentNaming

namespace Pridanex.Database.Client.Base
{
    using Pridanex.Database.Client.ComInterface;
    using Pridanex.WCF.Lib.Interfaces;
    using System.IO;

    /// <summary>
    /// Basisklasse des Datenbank-Dokumentmanager
    /// </summary>
    public class DBClientDocumentManagerBase : DBClientDatabaseManagerBase, IDbClientDocumentInterface
    {
        #region öffentliche Methoden

        /// <summary>
        /// Ablage Dokument in DB
        /// </summary>
        /// <param name="nTransActionId">TransaktionsNummer</param>
        /// <param name="sDescription">Bildbeschreibung</param>
        /// <param name="sDocPath">Speicherort des Dokuments</param>
        /// <returns>uint</returns>
        public uint InsertNewDocument(int nTransActionId, string sDescription, string sDocPath)
        {
            if (IsHostAvailable() == true)
            {
                return ((IDocumentManagerInterface)MyHost).InsertNewDocument(nTransActionId, sDescription, sDocPath);
            }
            // Without an available host, 0 comes back instead of a document id.
            return 0;
        }

        /// <summary>
        /// Ablage Image in DB
        /// </summary>
        /// <param name="nTransActionId">TransaktionsNummer</param>
        /// <param name="sDescription">Bildbeschreibung</param>
        /// <param name="sImagePath">Speicherort des Images</param>
        /// <returns>uint</returns>
        public uint InsertNewImage(int nTransActionId, string sDescription, string sImagePath)
        {
            if (IsHostAvailable() == true)
            {
                return ((IDocumentManagerInterface)MyHost).InsertNewImage(nTransActionId, sDescription, sImagePath);
            }
            // Without an available host, 0 comes back instead of an image id.
            return 0;
        }

        /// <summary>
        /// Ersetzen beliebiges Dokuments
        /// </summary>
        /// <param name="nTransActionId">TransaktionsNummer</param>
        /// <param name="nId">ID des Dokuments</param>
        /// <param name="sDocPath">Speicherort des Docs</param>
        /// <returns>bool</returns>
        public bool ReplaceDocument(int nTransActionId, uint nId, string sDocPath)
        {
            // false covers both an unavailable host and a failed replacement on the host.
            return IsHostAvailable() && ((IDocumentManagerInterface)MyHost).ReplaceDocument(nTransActionId, nId, sDocPath);
        }

        /// <summary>
        /// Ersetzen beliebiges Images
        /// </summary>
        /// <param name="nTransActionId">TransaktionsNummer</param>
        /// <param name="nId">Image-ID</param>
        /// <param name="sImagePath">Speicherort des Images</param>
        /// <returns>bool</returns>
        public bool ReplaceImage(int nTransActionId, uint nId, string sImagePath)
        {
            return IsHostAvailable() && ((IDocumentManagerInterface)MyHost).ReplaceImage(nTransActionId, nId, sImagePath);
        }

        /// <summary>
        /// liest ein Dokument entsprechend der angegebenen Id aus
        /// ist der Host nicht verfügbar, wird "" zurückgegeben
        /// </summary>
        /// <param name="nTransActionId">TransaktionsNummer</param>
        /// <param name="sOutputPath">Ausgabepfad für die Ablage des Dokuments</param>
        /// <param name="nId">gesuchte Image-Id</param>
        /// <returns>string(dokumentname + path) bzw. ""</returns>
        public string GetDocumentById(int nTransActionId, string sOutputPath, uint nId)
        {
            if (IsHostAvailable() == true)
            {
                return ((IDocumentManagerInterface)MyHost).GetDocumentById(nTransActionId, sOutputPath, nId);
            }
            // Without a host the result is "" rather than null, so callers test for an empty
            // string.
            return "";
        }

        /// <summary>
        /// Nachladen von Dokumenten im Netzwerk-Mode
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nId"></param>
        /// <returns></returns>
        public Stream GetDocumentStreamById(int nTransActionId, uint nId)
        {
            if (IsHostAvailable() == true)
            {
                // The Stream arrives through the streamed reply set up in CreateDefaultConnection.
                // The caller has to close it, which also releases the reply on the channel.
                return ((IDocumentManagerInterface)MyHost).GetDocumentStreamById(nTransActionId, nId);
            }
            // null here means the host was unavailable.
            return null;
        }

        /// <summary>
        /// Holt neben dem Dokument- bzw Imagepath die Bildbeschreibung
        /// </summary>
        /// <param name="nTransActionId">TransaktionsNummer</param>
        /// <param name="nId">ImageId</param>
        /// <returns>string</returns>
        public string GetDocumentDescription(int nTransActionId, uint nId)
        {
            if (IsHostAvailable() == true)
            {
                return ((IDocumentManagerInterface)MyHost).GetDocumentDescription(nTransActionId, nId);
            }
            // Same convention as GetDocumentById: "" when the host is unavailable.
            return "";
        }

        /// <summary>
        /// ändert die Beschreibung des angegebenen Bildes
        /// </summary>
        /// <param name="nTransActionId">TransaktionsNummer</param>
        /// <param name="nId">ImageId</param>
        /// <param name="sDescription">Bildbeschreibung</param>
        /// <returns>bool</returns>
        public bool UpdateDocumentDescription(int nTransActionId, uint nId, string sDescription)
        {
            // false covers both an unavailable host and a failed update on the host.
            return IsHostAvailable() && ((IDocumentManagerInterface)MyHost).UpdateDocumentDescription(nTransActionId, nId, sDescription);
        }

        /// <summary>
        /// Löscht ein Image in der Datenbank über seine Id
        /// </summary>
        /// <param name="nTransActionId">TransaktionsNummer</param>
        /// <param name="nId">Image-Id</param>
        /// <returns>bool</returns>
        public bool DeleteDocumentById(int nTransActionId, uint nId)
        {
            // false covers both an unavailable host and a failed deletion on the host.
            return IsHostAvailable() && ((IDocumentManagerInterface)MyHost).DeleteDocumentById(nTransActionId, nId);
        }

        #endregion öffentliche Methoden
    }
}
