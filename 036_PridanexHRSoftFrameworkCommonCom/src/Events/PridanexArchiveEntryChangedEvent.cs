/*
 * Event that carries one archive entity, passed to the constructor and exposed read-only; null is
 * not rejected, so ArchiveEntry may be null.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events
{
    public class PridanexArchiveEntryChangedEvent : IPridanexEvent
    {
        public PridanexArchiveEntryChangedEvent(IPridanexArchiveEntity archiveEntry)
        {
            ArchiveEntry = archiveEntry;
        }

        public IPridanexArchiveEntity ArchiveEntry { get; }
    }
}
