/*
 * Factory contract whose one method returns an IComponentManager to the caller.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;

namespace Pridanex.HRSoft.Framework.Common.Interfaces
{
    public interface IComponentManagerFactory
    {
        #region Methods

        IComponentManager CreateComponentManager();

        #endregion
    }
}
