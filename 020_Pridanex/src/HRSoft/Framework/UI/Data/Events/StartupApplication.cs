/*
 * An empty event type with no payload; its type alone marks application startup.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.UI.Data.Events
{
    public class StartupApplication : IPridanexEvent
    {
    }
}
