namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events
{
    /// <summary>
    /// The <see cref="IPridanexEvent"/> marker interface of the events published through the event aggregator.
    /// </summary>
    public interface IPridanexEvent
    {
    }
}
