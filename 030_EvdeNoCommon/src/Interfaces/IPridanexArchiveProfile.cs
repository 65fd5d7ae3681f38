using EvdeNo.Common.Enums;

namespace EvdeNo.Common.Interfaces
{
  /// <summary>
  /// Extends IPridanexProfile with placer settings. Positions, scales and modes are long, while
  /// SlowDownHeight and MaxForce are float.
  /// </summary>
  public interface IPridanexArchiveProfile : IPridanexProfile
  {
    /// <summary>
    /// Autoplace
    /// </summary>
    long AutoPlace { get; set; }
    /// <summary>
    /// Zielposition X
    /// </summary>
    long TargetPosX { get; set; }
    /// <summary>
    /// Zielposition Y
    /// </summary>
    long TargetPosY { get; set; }
    /// <summary>
    /// Z-Position für den Placer
    /// </summary>
    long PlacerPosZ { get; set; }
    /// <summary>
    /// Place-Modus
    /// </summary>
    long PlaceMode { get; set; }
    /// <summary>
    /// x-Skale
    /// </summary>
    long ScaleX { get; set; }
    /// <summary>
    /// y-Skale
    /// </summary>
    long ScaleY { get; set; }
    /// <summary>
    /// Image operator
    /// </summary>
    bool InvertTargetImageOperator { get; set; }
    /// <summary>
    /// Image operator
    /// </summary>
    bool InvertComponentImageOperator { get; set; }
    /// <summary>
    /// Component-Filter
    /// </summary>
    PridanexComponentFilterType ComponentFilter { get; set; }
    /// <summary>
    /// Component-Absenkhöhe / Slowdown
    /// </summary>
    float SlowDownHeight { get; set; }
    /// <summary>
    /// Component-Maximale-Kraft / Placeforce
    /// </summary>
    float MaxForce { get; set; }
  }
}
