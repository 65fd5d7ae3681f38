/*
 * Event message carrying one PridanexReworkDeviceType value in a get-only property. The value is
 * set once in the constructor and cannot change after publishing.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class PridanexReworkDeviceTypeChangedEvent : IPridanexEvent {
    #region Constructors

    public PridanexReworkDeviceTypeChangedEvent(PridanexReworkDeviceType deviceType) {
      DeviceType = deviceType;
    }

    #endregion

    #region Properties

    public PridanexReworkDeviceType DeviceType { get; }

    #endregion
  }
}
