using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexUserEntity : IBaseEntity
    {
        #region Properties

        bool RememberMe { get; set; }

        DateTime CreationDate { get; set; }

        string FirstName { get; set; }

        PridanexGenderType Gender { get; set; }

        string LastName { get; set; }

        string Password { get; set; }

        /// <summary>
        /// Profiles and UserSettings hold full entities, but Roles holds only IDs. Single entries
        /// change through the Insert and Remove methods, and each setter replaces the whole list.
        /// </summary>
        IReadOnlyList<IPridanexProfileEntity> Profiles { get; set; }

        IReadOnlyList<Guid> Roles { get; set; }

        bool ShowAssemblyHints { get; set; }

        string UserName { get; set; }

        /// <summary>
        /// Each settings entry also stores a UserID pointing back to its owner.
        /// </summary>
        IReadOnlyList<IPridanexUserSettingsEntity> UserSettings { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Inserts a profile to the list of profiles.
        /// </summary>
        /// <param name="profile">Profile to be added.</param>
        /// <returns>True for successful insert.</returns>
        bool InsertProfile(IPridanexProfileEntity profile);

        /// <summary>
        /// Inserts a role to the list of roles.
        /// </summary>
        /// <param name="roleID">Role to be added.</param>
        /// <returns>True for successful insert.</returns>
        bool InsertRole(Guid roleID);

        /// <summary>
        /// Adds one settings entry and, like the other Insert methods, reports the outcome as a
        /// bool.
        /// </summary>
        bool InsertUserSettings(IPridanexUserSettingsEntity userSettings);

        /// <summary>
        /// Removes a profile from the list of profiles.
        /// </summary>
        /// <param name="id">Profile ID.</param>
        void RemoveProfile(Guid id);

        /// <summary>
        /// Removes a role from the list of roles.
        /// </summary>
        /// <param name="id">Role ID.</param>
        void RemoveRole(Guid id);

        /// <summary>
        /// Removes a settings entry by its ID.
        /// </summary>
        void RemoveUserSettings(Guid id);

        #endregion
    }
}
