/*
 * Declares the smallest runnable contract: a parameterless Execute plus the Dispose of
 * IDisposable.
 */
using System;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface ICalnoMexBase : IDisposable
    {
        #region Methods

        void Execute();

        #endregion
    }
}
