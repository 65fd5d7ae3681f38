using System;

namespace EvdeNo.Common.Interfaces
{
  /// <summary>
  /// Pridanex-Archiv
  /// </summary>
  public interface IPridanexArchive
  {
    /// <summary>
    /// Die Daten sind bestätigt und werden in die DB gespeichert.
    /// </summary>
    bool IsSaved { get; set; }
    /// <summary>
    /// Benutzer
    /// </summary>
    IPridanexUser     User { get; set; }
    /// <summary>
    /// Profil
    /// </summary>
    IPridanexProfile  Profile { get; set; }
    /// <summary>
    /// Import-Datei für den Pridanex-Placer
    /// </summary>
    IPridanexDocument CsvDocument { get; set; }
    /// <summary>
    /// Video-Image-Datei
    /// </summary>
    IPridanexDocument ImageDocument { get; set; }
    /// <summary>
    /// Zeitdauer des Lötens
    /// </summary>
    long TimeSpan { get; set; }
    /// <summary>
    /// Trackingcode
    /// </summary>
    string         TrackingCode { get; set; }
    string         Description { get; set; }
    DateTime       ArchivDate { get; set; }
    /// <summary>
    /// ProfilCsvFile and ImageFileName are plain strings, kept beside the CsvDocument and
    /// ImageDocument objects above.
    /// </summary>
    string         ProfilCsvFile { get; set; }
    string         ImageFileName { get; set; }
    IPridanexDocumentSettings DocSetting { get; set; }

    /// <summary>
    /// HasValidData is read-only and is decided by the implementation. IsSaved, by contrast, is set
    /// by the caller.
    /// </summary>
    bool HasValidData { get; }
  }
}
