/*
 * Holds a string setting stored under a key and owned by the user whose ID is in UserID.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexUserSettingsEntity : IBaseEntity
    {
        #region Properties

        string Key { get; set; }

        string StringValue { get; set; }

        Guid UserID { get; set; }

        #endregion
    }
}
