namespace EvdeNo.Common.Enums
{
  /// <summary>
  /// Used by IPridanexArchiveProfile.ComponentFilter. Undefined is zero, so BGA is 1.
  /// </summary>
  public enum PridanexComponentFilterType
  {
    Undefined = 0,
    BGA,
    QFP,
    PLCC,
    MLF,
    SOIC,
    CSP,
    Kleinbauteil
  }
}
