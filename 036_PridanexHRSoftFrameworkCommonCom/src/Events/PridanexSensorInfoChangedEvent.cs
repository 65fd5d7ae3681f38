/*
 * Event message pairing a string key with an untyped value, both get-only. Receivers must cast
 * Value to whatever type the Key implies.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class PridanexSensorInfoChangedEvent : IPridanexEvent {
    #region Constructors

    public PridanexSensorInfoChangedEvent(string key, object value) {
      Key = key;
      Value = value;
    }

    #endregion

    #region Properties

    public string Key { get; }

    public object Value { get; }

    #endregion
  }
}
