/*
 * Empty event type with no data; the type alone is the message.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class CancelReworkWorkflowEvent : IPridanexEvent {
  }
}
