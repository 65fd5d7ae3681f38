/*
 * An IPridanexEvent with no data; the event's type alone marks a language change.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events
{
    public class PridanexApplicationLanguageChangedEvent : IPridanexEvent
    {
    }
}
