namespace Pridanex.HR600.BusinessLayer.Interfaces
{
    /// <summary>
    /// Interface of the business layer that <see cref="Base.ControlBase"/> offers its host; the host calls
    /// the class directly, so the interface declares no members of its own.
    /// </summary>
    public interface IControlInterface
    {
    }
}
