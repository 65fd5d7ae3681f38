/*
 * Event message with one get-only Active flag, fixed once through the constructor.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events
{
  public class PridanexVisionBoxImageAquisitionChangedEvent : IPridanexEvent
  {
    #region Constructors

    public PridanexVisionBoxImageAquisitionChangedEvent(bool active)
    {
      Active = active;
    }

    #endregion Constructors

    #region Properties

    public bool Active { get; }

    #endregion Properties
  }
}
