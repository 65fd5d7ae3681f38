/*
 * Declares a synchronous store for general data entries, looked up by Guid ID or by string key;
 * Insert reports its outcome as a bool.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess
{
    public interface IPridanexGeneralDataRepository
    {
        #region Methods

        IPridanexGeneralDataEntity GetData(Guid id);

        IPridanexGeneralDataEntity GetData(string key);

        bool Insert(IPridanexGeneralDataEntity dataEntity);

        void Remove(Guid dataID);

        void Save();

        #endregion
    }
}
