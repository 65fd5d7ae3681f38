namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Entities;

    /// <summary>
    /// Defines the profile manager handling system profiles.
    /// </summary>
    public interface IPridanexProfileManager
    {
        /// <summary>
        /// Gets the status of the profile defined as active profile.
        /// </summary>
        IPridanexProfileEntity ActiveProfile { get; }

        /// <summary>
        /// Gets the list of currently available profiles including default profiles.
        /// </summary>
        IReadOnlyList<IPridanexProfileEntity> Profiles { get; }

        /// <summary>
        /// Creates the new profile instance.
        /// </summary>
        /// <returns>The new profile instance.</returns>
        IPridanexProfileEntity CreateProfile();

        /// <summary>
        /// create a new timezone instance.
        /// </summary>
        /// <returns>new timezone instance</returns>
        IPridanexTimeZoneEntity CreateTimeZone();

        /// <summary>
        /// Deletes the profile by the given profile ID.
        /// </summary>
        /// <param name="profileID">ID as identification input for delete process.</param>
        Task DeleteAsync(Guid profileID);

        /// <summary>
        /// Gets the list of profiles by the given user' ID.
        /// </summary>
        /// <param name="userID">The user' ID.</param>
        /// <returns>List of profiles.</returns>
        Task<IReadOnlyList<IPridanexProfileEntity>> GetAllProfilesOfUserAsync(Guid userID);

        /// <summary>
        /// Warning: In order to menintain compatibility with historic archives
        /// function supports loading missing system profiles that were previously
        /// stored on disk and were not the part of the database.
        /// </summary>
        IPridanexProfileEntity GetProfile(Guid id);

        /// <summary>
        /// Gets the profile by the given profile ID.
        /// </summary>
        /// <param name="id">Identification criteria for searching.</param>
        /// <returns>The result, the profile.</returns>
        Task<IPridanexProfileEntity> GetProfileAsync(Guid id);

        /// <summary>
        /// Saves the profile.
        /// </summary>
        /// <param name="profile">The given profile.</param>
        Task SaveAsync(IPridanexProfileEntity profile);

        /// <summary>
        /// Sets the given profile as active profile.
        /// </summary>
        /// <param name="profile">The profile to activate.</param>
        void SetActiveProfile(IPridanexProfileEntity profile);
    }
}
