/*
 * Creates, reads, stores and deletes heating profiles through a profile repository, and keeps
 * track of which profile is active. The repository is taken from the database manager's unit of
 * work once, in the constructor, and every read and write goes through that instance.
 * CreateProfile builds a complete default profile in memory, with nine time zones and their heater
 * settings, and stores nothing. A caller persists the profile with SaveAsync, which inserts and
 * then saves, just as DeleteAsync removes and then saves. SetActiveProfile only holds the choice
 * in memory and announces each change through the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// Defines a manager to handle profiles.
    /// </summary>
    public class PridanexProfileManager : IPridanexProfileManager
    {
        #region Members
        /// <summary>
        /// One logger serves the class; each debug message below is built only when IsDebugEnabled
        /// is true, so the interpolated strings cost nothing otherwise.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IPridanexDatabaseManager _databaseManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexProfileRepository _profileRepository;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexProfileManager"/> class.
        /// </summary>
        /// <param name="databaseManager">The database manager.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="localizationService">The localization service.</param>
        /// <exception cref="System.ArgumentNullException">databaseManager;Database manager must not be null!</exception>
        public PridanexProfileManager(IPridanexDatabaseManager databaseManager, IEventAggregator eventAggregator, ILocalizationService localizationService)
        {
            if (databaseManager == null)
            {
                throw new ArgumentNullException(nameof(databaseManager), "Database manager must not be null!");
            }
            // Only databaseManager is checked for null; eventAggregator is first used in
            // SetActiveProfile and localizationService in CreateProfile. The repository is read
            // once here, so any other repository UnitOfWork hands out later is not used by this
            // manager.
            _profileRepository = databaseManager.UnitOfWork.ProfileRepository;
            _databaseManager = databaseManager;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the active profile entity.
        /// </summary>
        /// <value>
        /// The active profile.
        /// </value>
        public IPridanexProfileEntity ActiveProfile { get; private set; }

        /// <summary>
        /// Gets the collection of all profiles which are stored in database in last saved time.
        /// </summary>
        /// <value>
        /// The profiles.
        /// </value>
        public IReadOnlyList<IPridanexProfileEntity> Profiles => _profileRepository.GetAllProfiles().ToList().AsReadOnly();
        #endregion

        #region Methods
        /// <summary>
        /// Creates the profile.
        /// </summary>
        /// <returns>IPridanexProfileEntity.</returns>
        public IPridanexProfileEntity CreateProfile()
        {
            // The ID is not set here; each child entity below is tied to whatever profile.ID the
            // new entity already carries.
            var profile = new PridanexProfileEntity
            {
                HeaterHeadPosition = PridanexHeaterHeadPositionType.Distance70mm,
                Sensor = PridanexSensorType.IRS,
                MaxTemperature = 300,
            };

            var imageProcessingParameters = new CalnoMexParametersEntity(profile.ID)
            {
                ShowOverlap = true
            };
            profile.ImageProcessingParameter = imageProcessingParameters;

            // Nine time zones follow, numbered 0 to 8, each with a TimeValue of 20 and with
            // temperatures 30, 70, 70, 100, 100, 40, 100, 100, 40. Each gets its own heater
            // configuration object from CreateHeaterConfigEntity, so editing one zone's settings
            // leaves the others unchanged. Zone names are looked up at creation time, so they stay
            // in the language that was active when the profile was built.
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 30,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.InitialTemperature,
                TimeZoneNumber = 0,
                TimeZoneName = _localizationService.GetStringByKey("Profile_InitTemperature")
            });
            // Zones 1 and 2 are both HeatingPhase with the same name key and temperature; only
            // TimeZoneNumber tells them apart.
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 70,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.HeatingPhase,
                TimeZoneNumber = 1,
                TimeZoneName = _localizationService.GetStringByKey("Profile_HeatingPhase")
            });
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 70,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.HeatingPhase,
                TimeZoneNumber = 2,
                TimeZoneName = _localizationService.GetStringByKey("Profile_HeatingPhase")
            });
            // Zones 3 to 5 form the soldering sequence: preheat to 100, solder at 100, cool to 40.
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 100,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.HeatingPhasePreSoldering,
                TimeZoneNumber = 3,
                TimeZoneName = _localizationService.GetStringByKey("Profile_PresolderingPhase")
            });
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 100,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.Soldering,
                TimeZoneNumber = 4,
                TimeZoneName = _localizationService.GetStringByKey("Profile_SolderingPhase")
            });
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 40,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.CoolDownPhaseSoldering,
                TimeZoneNumber = 5,
                TimeZoneName = _localizationService.GetStringByKey("Profile_CoolDownPhase")
            });
            // Zones 6 to 8 repeat the same 100, 100, 40 pattern for desoldering.
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 100,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.HeatingPhasePreDesoldering,
                TimeZoneNumber = 6,
                TimeZoneName = _localizationService.GetStringByKey("Profile_PredesolderingPhase")
            });
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 100,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.Desoldering,
                TimeZoneNumber = 7,
                TimeZoneName = _localizationService.GetStringByKey("Profile_DesolderingPhase")
            });
            // Shares the name key of zone 5 but has its own type, CoolDownPhaseDesoldering.
            profile.InsertTimeZone(new PridanexTimeZoneEntity
            {
                HeaterConfig = CreateHeaterConfigEntity(),
                Temperature = 40,
                ProfileID = profile.ID,
                TimeValue = 20,
                TimeZoneType = PridanexTimeZoneType.CoolDownPhaseDesoldering,
                TimeZoneNumber = 8,
                TimeZoneName = _localizationService.GetStringByKey("Profile_CoolDownPhase")
            });
            // The placer defaults to plain placing with no dip mode, again keyed by profile.ID.
            profile.PlacerPosition = new PridanexPlacerPositionEntity(profile.ID)
            {
                PlaceDipMode = PridanexPlaceDipModeType.None,
                PlacerMode = PridanexPlacerModeType.Place
            };

            // Nothing has been written to the repository at this point; the profile exists only in
            // memory until it is passed to SaveAsync.
            return profile;
        }

        /// <summary>
        /// Creates the time zone.
        /// </summary>
        /// <returns>IPridanexTimeZoneEntity.</returns>
        public IPridanexTimeZoneEntity CreateTimeZone()
        {
            // Unlike the zones in CreateProfile, this one gets no heater configuration, profile
            // ID, number or name here; the caller must fill them in.
            return new PridanexTimeZoneEntity();
        }

        /// <summary>
        /// Deletes the asynchronous.
        /// </summary>
        /// <param name="profileID">The profile identifier.</param>
        /// <returns>Task.</returns>
        public async Task DeleteAsync(Guid profileID)
        {
            // RemoveAsync and SaveAsync run in this order on the same repository; if either
            // throws, the exception reaches the caller and nothing is logged.
            await _profileRepository.RemoveAsync(profileID).ConfigureAwait(false);
            await _profileRepository.SaveAsync().ConfigureAwait(false);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Profile with Id '{profileID}' is removed from DB.");
            }
        }

        /// <summary>
        /// Get all the profiles which is created by the specific user in the asynchronous way.
        /// </summary>
        /// <param name="userID">User ID.</param>
        /// <returns>profiles</returns>
        public async Task<IReadOnlyList<IPridanexProfileEntity>> GetAllProfilesOfUserAsync(Guid userID)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Reading all the profiles of the user with ID '{userID}'");
            }

            // ConfigureAwait(false) lets the filtering below run on a thread-pool thread rather
            // than the caller's context; a caller's own await still resumes on its context.
            var profiles = await _profileRepository.GetAllProfilesOfUserAsync(userID).ConfigureAwait(false);
            // Only Profile entries are returned; any other profile type the repository
            // yields for the user is filtered out.
            return profiles.Where(p => p.ProfileType == ProfileType.Profile).ToList().AsReadOnly();
        }

        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IPridanexProfileEntity.</returns>
        public IPridanexProfileEntity GetProfile(Guid id)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Reading the profile with ID '{id}'");
            }
            // Guid.Empty returns null without querying the repository; the debug message above is
            // still written for it, which GetProfileAsync does not do.
            if (id.Equals(Guid.Empty))
            {
                return null;
            }
            // What comes back for an unknown ID is up to the repository.
            return _profileRepository.GetProfile(id);
        }

        /// <summary>
        /// Gets the profile asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IPridanexProfileEntity.</returns>
        public async Task<IPridanexProfileEntity> GetProfileAsync(Guid id)
        {
            // This is the same empty-ID shortcut as GetProfile, without the debug log.
            if (id.Equals(Guid.Empty))
            {
                return null;
            }
            return await _profileRepository.GetProfileAsync(id).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>Task.</returns>
        public async Task SaveAsync(IPridanexProfileEntity profile)
        {
            // Insert then save, in the same order and with the same error path as DeleteAsync.
            await _profileRepository.InsertAsync(profile).ConfigureAwait(false);
            await _profileRepository.SaveAsync().ConfigureAwait(false);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Saved the profile with Id '{profile.ID}', name '{profile.ProfileName}' into DB.");
            }
        }

        /// <summary>
        /// Sets the active profile.
        /// </summary>
        /// <param name="profile">The profile that will be used as active one.</param>
        public void SetActiveProfile(IPridanexProfileEntity profile)
        {
            // This is a reference comparison on the interface type: passing the same instance
            // again does nothing, while a different instance with the same ID counts as a change
            // and is published.
            if (ActiveProfile == profile)
            {
                return;
            }
            ActiveProfile = profile;
            // ActiveProfile is already updated when the event goes out, so handlers that read it
            // see the new profile.
            _eventAggregator.Publish(new PridanexActiveProfileChangedEvent(profile));

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Profile with name'{profile.ProfileName}', id'{profile.ID}' is set as active profile.");
            }
        }
        #endregion

        #region Inner Methods
        /// <summary>
        /// This method is static: it reads no manager state and returns a new object on every call.
        /// </summary>
        private static PridanexHeaterConfigEntity CreateHeaterConfigEntity()
        {
            // All three bottom zones are enabled, fixed and boosted at 100; both top zones, hot
            // air and IR are on; fan is 100, both balances are 50 and contact offset is 0. Pipette
            // heating is the only switch left off.
            return new PridanexHeaterConfigEntity()
            {
                BottomBoostZone1 = 100,
                BottomBoostZone2 = 100,
                BottomBoostZone3 = 100,
                BottomHeaterFixed1 = true,
                BottomHeaterFixed2 = true,
                BottomHeaterFixed3 = true,
                BottomZone1Enabled = true,
                BottomZone2Enabled = true,
                BottomZone3Enabled = true,
                ContactOffset = 0,
                Fan = 100,
                HeaterBalance = 50,
                HotAirEnabled = true,
                IR2FanBalance = 50,
                IREnabled = true,
                PipetteHeatingEnabled = false,
                TopInnerZoneEnabled = true,
                TopOuterZoneEnabled = true
            };
        }
        #endregion
    }
}
