/*
 * Makes copies of profiles and users that can be saved beside the originals. The async extensions
 * run the work on a thread-pool task. Each private method takes the entity's Clone, gives the copy
 * a new ID, then gives its owned entities new IDs and points their ProfileID or UserID at the
 * copy. For profiles, time zones get their new IDs before heater configurations, because the
 * old-to-new zone map built there rewrites each heater configuration's list of zone IDs. A null
 * entity, or a Clone that is not of the entity type, yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;

namespace Pridanex.HRSoft.Framework.Common.Common.Helpers
{
    /// <summary>
    /// Copies entities so that the copy can be saved beside the original: the copy and the
    /// entities it owns get new IDs.
    /// </summary>
    public static class CloneEntityHelper
    {
        #region Public Methods

        /// <summary>
        /// A null profile gives a task whose result is null, and no exception is raised.
        /// </summary>
        public static Task<IPridanexProfileEntity> CloneProfileWithNewIDAsync(this IPridanexProfileEntity profile)
        {
            return Task.Run(() => CloneProfileWithNewID(profile));
        }

        public static Task<IPridanexUserEntity> CloneUserWithNewIDAsync(this IPridanexUserEntity user)
        {
            return Task.Run(() => CloneUserWithNewID(user));
        }

        #endregion Public Methods

        #region Private Methods

        private static IPridanexProfileEntity CloneProfileWithNewID(IPridanexProfileEntity profile)
        {
            // Clone is a serialization round trip: the nested entities are new instances that
            // still carry the IDs of the original, and the thumbnail is not serialized.
            if (!(profile?.Clone() is IPridanexProfileEntity clone))
            {
                return null;
            }

            clone.ID = Guid.NewGuid();
            clone.ProfileThumbnail = profile.ProfileThumbnail;

            if (clone.ImageProcessingParameter != null)
            {
                clone.ImageProcessingParameter.ID = Guid.NewGuid();
            }

            if (clone.PlacerPosition != null)
            {
                clone.PlacerPosition.ID = Guid.NewGuid();
            }

            foreach (var document in clone.Documents)
            {
                document.ID = Guid.NewGuid();
                document.ProfileID = clone.ID;
            }

            // Maps each old time zone ID to its new one; filled here and read below when the
            // heater configurations list their zones.
            var timeZoneIDs = new Dictionary<Guid, Guid>();
            foreach (var timeZone in clone.TimeZones)
            {
                var newTimeZoneID = Guid.NewGuid();
                timeZoneIDs[timeZone.ID] = newTimeZoneID;
                timeZone.SetTimeZoneID(newTimeZoneID);
                timeZone.ProfileID = clone.ID;
            }

            // Zones that shared one heater configuration (same ID) share its new ID as well.
            var heaterConfigIDs = new Dictionary<Guid, Guid>();
            var changedHeaterConfigs = new List<IPridanexHeaterConfigEntity>();
            foreach (var heaterConfig in clone.TimeZones.Select(t => t.HeaterConfig).Where(h => h != null))
            {
                // An instance used by several zones is renumbered only once, because on a second
                // visit its ID is already new, would miss the map and get yet another ID.
                if (changedHeaterConfigs.Any(h => ReferenceEquals(h, heaterConfig)))
                {
                    continue;
                }

                if (!heaterConfigIDs.TryGetValue(heaterConfig.ID, out var newHeaterConfigID))
                {
                    newHeaterConfigID = Guid.NewGuid();
                    heaterConfigIDs.Add(heaterConfig.ID, newHeaterConfigID);
                }

                heaterConfig.ID = newHeaterConfigID;
                // Zone IDs not in the map stay as they are: with zone A renumbered to A2, a list
                // [A, X] becomes [A2, X].
                heaterConfig.TimeZones = heaterConfig.TimeZones
                    .Select(id => timeZoneIDs.TryGetValue(id, out var newTimeZoneID) ? newTimeZoneID : id)
                    .ToList();
                changedHeaterConfigs.Add(heaterConfig);
            }

            return clone;
        }

        private static IPridanexUserEntity CloneUserWithNewID(IPridanexUserEntity user)
        {
            if (!(user?.Clone() is IPridanexUserEntity clone))
            {
                return null;
            }

            clone.ID = Guid.NewGuid();
            // Each setting gets its own ID and is linked to the copy, not to the original user.
            foreach (var userSetting in clone.UserSettings)
            {
                userSetting.ID = Guid.NewGuid();
                userSetting.UserID = clone.ID;
            }

            return clone;
        }

        #endregion Private Methods
    }
}
