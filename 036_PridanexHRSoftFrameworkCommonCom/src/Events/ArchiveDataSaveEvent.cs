/*
 * Event payload that carries a single string in its settable Data property, which the constructor
 * sets.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events
{
    public class ArchiveDataSaveEvent : IPridanexEvent
    {
        public ArchiveDataSaveEvent(string data)
        {
            Data = data;
        }

        public string Data { get; set; }
    }
}
