namespace DorviTro.Core.Processing
{
    /// <summary>
    /// A task that reports whether it has started and finished.
    /// </summary>
    public interface INotifyTask : ITask
    {
        bool HasStarted { get; }

        bool HasFinished { get; }
    }
}
