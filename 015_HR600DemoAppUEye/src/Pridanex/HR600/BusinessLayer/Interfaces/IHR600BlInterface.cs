namespace Pridanex.HR600.BusinessLayer.Interfaces
{
    /// <summary>
    /// Interface of the business layer that <see cref="HR600BusinessLayer"/> offers its host; the host calls
    /// the class directly, so the interface declares no members of its own.
    /// </summary>
    public interface IHR600BlInterface
    {
    }
}
