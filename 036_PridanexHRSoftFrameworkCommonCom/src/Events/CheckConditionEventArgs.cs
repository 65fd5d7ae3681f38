/*
 * Event data whose settable IsTrue lets a handler report a condition result.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class CheckConditionEventArgs : EventArgs {
    #region Properties

    public bool IsTrue { get; set; }

    #endregion
  }
}
