namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using System;
    using Entities;

    /// <summary>
    /// Entries are reached two ways, by Guid and by setting name.
    /// </summary>
    public interface IPridanexGeneralDataManager
    {

        /// <summary>
        /// gets the general Data from the datastore. If no data present the method creates an instance.
        /// </summary>
        /// <param name="dataID">id to find specific general data</param>
        /// <returns>the general Datainstance</returns>
        IPridanexGeneralDataEntity GetGeneralData(Guid dataID);

        /// <summary>
        /// gets the general Data from the datastore. If no data present the method creates an instance.
        /// this method searches for the Name of the setting
        /// </summary>
        /// <param name="dataName">name to find specific general data</param>
        /// <returns>the general Datainstance</returns>
        IPridanexGeneralDataEntity GetGeneralData(string dataName);

        /// <summary>
        /// saves the general data from the managerinstance into the datastore.
        /// </summary>
        void Save(IPridanexGeneralDataEntity data);

        /// <summary>
        /// Deletes the general data from the datastore.
        /// </summary>
        void DeleteGeneralData(Guid dataID);

        /// <summary>
        /// Creates a new instance directly; the GetGeneralData overloads also create one when no
        /// stored data matches.
        /// </summary>
        IPridanexGeneralDataEntity CreateGeneralData();
    }
}
