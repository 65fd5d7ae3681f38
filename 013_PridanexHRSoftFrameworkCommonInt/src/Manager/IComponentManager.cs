/*
 * Disposable component contract with an asynchronous initialisation that returns success, plus a
 * flag for the initialised state.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using System;
    using System.Threading.Tasks;

    public interface IComponentManager : IDisposable
    {
        bool IsInitialized { get; }
        Task<bool> InitializeAsync();
    }
}
