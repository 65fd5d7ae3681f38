using System;

namespace DorviTro.Core.Processing
{
    /// <summary>
    /// A unit of work run by the processing queues, which dispose it after it ran.
    /// </summary>
    public interface ITask : IDisposable
    {
        void Execute();
    }
}
