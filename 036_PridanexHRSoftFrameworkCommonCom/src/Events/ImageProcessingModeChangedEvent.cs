/*
 * Event message with one get-only IsLiveMode flag, fixed once through the constructor.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class ImageProcessingModeChangedEvent : IPridanexEvent {
    #region Constructors

    public ImageProcessingModeChangedEvent(bool isLiveMode) {
      IsLiveMode = isLiveMode;
    }

    #endregion

    #region Properties

    public bool IsLiveMode { get; }

    #endregion
  }
}
