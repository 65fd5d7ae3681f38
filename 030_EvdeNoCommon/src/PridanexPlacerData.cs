using System;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common
{
  /// <summary>
  /// Kapselt Bestückparameter, welche nötig sind um die Bestückmaschine
  /// "einzurichten", also das nächste Bestückprofil zu laden
  /// </summary>
  public class PridanexPlacerData : IPridanexPlacerData
  {
    #region Properties
    /// <summary>
    /// Aktives Profil
    /// </summary>
    public virtual IPridanexProfile Profile { get; set; }

    private PridanexComponentFilterType _componentFilter;
    /// <summary>
    /// Filtert die Bauteile welche für die Zuordnung verwendet werden (angezeigt werden)
    /// </summary>
    [Obsolete("Zukünftig nur noch Property ComponentFilter verwenden da FilterValue nicht typsicher ist.")]
    public long FilterValue
    {
      // The raw number and ComponentFilter are kept in step by hand, each setter writing the
      // other's field directly so neither re-enters the other.
      get { return _filterValue; }
      set
      {
        // An unchanged value returns before mapping, so ComponentFilter is not recomputed.
        if (_filterValue == value)
          return;

        _filterValue = value;

        // Codes 1 to 7 map to a filter type. Any other code stores Undefined but keeps the raw
        // number, so FilterValue 9 reads back as 9 while ComponentFilter is Undefined.
        switch (_filterValue)
        {
          case 1:
            _componentFilter = PridanexComponentFilterType.BGA;
            break;
          case 2:
            _componentFilter = PridanexComponentFilterType.QFP;
            break;
          case 3:
            _componentFilter = PridanexComponentFilterType.PLCC;
            break;
          case 4:
            _componentFilter = PridanexComponentFilterType.MLF;
            break;
          case 5:
            _componentFilter = PridanexComponentFilterType.SOIC;
            break;
          case 6:
            _componentFilter = PridanexComponentFilterType.CSP;
            break;
          case 7:
            _componentFilter = PridanexComponentFilterType.Kleinbauteil;
            break;
          default:
            _componentFilter = PridanexComponentFilterType.Undefined;
            break;
        }
      }
    }
    private long _filterValue;


    /// <summary>
    /// Automatikmodus (Ein,Aus,Auto)
    /// </summary>
    public long Automation { get; set; }

    /// <summary>
    /// X-Bestückkoordinate
    /// </summary>
    public long TargetPosX { get; set; }

    /// <summary>
    /// Y-Bestückkoordinate
    /// </summary>
    public long TargetPosY { get; set; }

    /// <summary>
    /// Z-Bestückkoordinate
    /// </summary>
    public long PlacerPosZ { get; set; }

    /// <summary>
    /// Art der Bestückung (Direkt, über Spiegel etc.)
    /// </summary>
    public long PlaceMode { get; set; }

    /// <summary>
    /// Skalierung in X-Richtung (0-1)
    /// </summary>
    public long ScaleX { get; set; }

    /// <summary>
    /// Skalierung in Y-Richtung (0-1)
    /// </summary>
    public long ScaleY { get; set; }

    /// <summary>
    /// Gibt an, ob das Zielbild invertiert werden soll (Bei LCD muss dies deaktiviert werden)
    /// </summary>
    public bool InvertTargetImageOperator { get; set; }

    /// <summary>
    /// Gibt an, ob das Bauteilbild invertiert werden soll (Bei LCD muss dies deaktiviert werden)
    /// </summary>
    public bool InvertComponentImageOperator { get; set; }

    /// <summary>
    /// Gibt die Höhe in Umdrehungen an ab der die Z-Achse langsamer beschleunigen soll
    /// </summary>
    public float SlowDownHeight { get; set; }

    /// <summary>
    /// Gibt die maximale kraft an mit der die Z-Achse drücken soll
    /// </summary>
    public float MaxForce { get; set; }
    #endregion

    #region IPridanexPlacerData

    /// <summary>
    /// Filtert die Bauteile welche für die Zuordnung verwendet werden (angezeigt werden)
    /// </summary>
    public PridanexComponentFilterType ComponentFilter
    {
      get { return _componentFilter; }
      set
      {
        // If the filter is already Undefined, setting Undefined returns here and an unmapped
        // FilterValue such as 9 is kept instead of being reset to 0.
        if (_componentFilter == value)
          return;
        _componentFilter = value;

        // Undefined and any unlisted type give code 0.
        switch (_componentFilter)
        {
          case PridanexComponentFilterType.BGA:
            _filterValue = 1;
            break;
          case PridanexComponentFilterType.QFP:
            _filterValue = 2;
            break;
          case PridanexComponentFilterType.PLCC:
            _filterValue = 3;
            break;
          case PridanexComponentFilterType.MLF:
            _filterValue = 4;
            break;
          case PridanexComponentFilterType.SOIC:
            _filterValue = 5;
            break;
          case PridanexComponentFilterType.CSP:
            _filterValue = 6;
            break;
          case PridanexComponentFilterType.Kleinbauteil:
            _filterValue = 7;
            break;
          default:
            _filterValue = 0;
            break;
        }
      }
    }




    /// <summary>
    /// Only the presence of a Profile counts, not any of the numeric settings.
    /// </summary>
    public bool HasValidData
    {
      get { return Profile != null; }
    }

    public virtual IPridanexPlacerData Clone()
    {
      IPridanexPlacerData newImpl = new PridanexPlacerData();
      // Profile is not copied, so the clone reports HasValidData false until a Profile is
      // assigned.
      return CopyTo(newImpl);
    }

    public bool WriteProtected { get; set; }

    public virtual IPridanexPlacerData CopyTo(IPridanexPlacerData destination)
    {
      // A null destination is returned as null without error.
      if (destination != null)
      {
        destination.Automation = Automation;
        // The filter travels only as ComponentFilter, so an unmapped raw FilterValue is not
        // carried over.
        destination.ComponentFilter = ComponentFilter;
        destination.InvertComponentImageOperator = InvertComponentImageOperator;
        destination.InvertTargetImageOperator = InvertTargetImageOperator;
        destination.PlaceMode = PlaceMode;
        destination.PlacerPosZ = PlacerPosZ;
        destination.ScaleX = ScaleX;
        destination.ScaleY = ScaleY;
        destination.TargetPosX = TargetPosX;
        destination.TargetPosY = TargetPosY;
        destination.SlowDownHeight = SlowDownHeight;
        destination.MaxForce = MaxForce;
      }
      return destination;
    }

    #endregion

    #region Comparisons

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      // Exact type match, so a subclass instance never equals a base instance.
      if (obj.GetType() != GetType())
        return false;
      return Equals((IPridanexPlacerData)obj);
    }

    protected bool Equals(IPridanexPlacerData other)
    {
      // Equality rests on Profile alone. Two instances with different coordinates or force but the
      // same Profile are equal.
      return other != null && Equals(Profile, other.Profile);
    }

    public override int GetHashCode()
    {
      // Matches Equals: same Profile, same hash. Without a Profile, all instances hash to 0.
      return (Profile != null) ? Profile.GetHashCode() : 0;
    }

    #endregion

    public override string ToString()
    {
      if (Profile == null)
        return "<null>";
      return Profile.Name;
    }
  }
}
