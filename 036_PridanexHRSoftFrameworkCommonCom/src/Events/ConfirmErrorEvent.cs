/*
 * Event type with no members, so it carries no data beyond its type.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events
{
    public class ConfirmErrorEvent : IPridanexEvent
    {
    }
}
