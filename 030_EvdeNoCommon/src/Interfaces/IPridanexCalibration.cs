using System;

namespace EvdeNo.Common.Interfaces
{
  /// <summary>
  /// Kalibrierungsdaten
  /// </summary>
  public interface IPridanexCalibration
  {
    /// <summary>
    /// Name des Users bei dem die Kalibrierung stattgefunden hat
    /// </summary>
    string UserName { get; set; }
    /// <summary>
    /// Zeitstempel für Kalibrierung
    /// </summary>
    DateTime TimeStamp { get; set; }
    /// <summary>
    /// Kalibrierungskonstanten
    /// </summary>
    double GainTe1 { get; set; }
    /// <summary>
    /// Each sensor has a gain and offset pair. Only TE1 and TE2 are covered, not TE3 or IRS.
    /// </summary>
    double OffsetTe1 { get; set; }
    double GainTe2 { get; set; }
    double OffsetTe2 { get; set; }

    bool HasValidData { get; }
  }
}
