using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities;
using log4net;
using System;
using TimeZone = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities.TimeZone;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<Database>
    {
        /// <summary>
        /// A single logger is shared by every instance and keyed to this class, so the seed steps
        /// log under one logger name.
        /// </summary>
        private static readonly ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs when the migrations pipeline builds this configuration, before any migration or
        /// Seed call.
        /// </summary>
        public Configuration()
        {
            // With automatic migrations off, a model change reaches the database only through an
            // explicit migration class.
            AutomaticMigrationsEnabled = false;
            // Entity Framework stores this key with each row of its migration history, so changing
            // it would make existing history rows stop matching this configuration.
            ContextKey = "Pridanex.Modules.DataAccess.EntityFramework.Database";
        }

        /// <summary>
        /// Seed runs after every update to the latest migration, not once, so each step below is
        /// written to leave already converted data as it is.
        /// </summary>
        protected override void Seed(Database context)
        {
            // This method will be called after migrating to the latest version.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Calling the Seed Method");
            }
            // The copy step must run first: it adds the zone numbered 0 and gives all zones one
            // shared heater config before the zone edits below renumber the templates.
            ProfileTemplatesCopyToAll(context);
            ProfileTemeplatesDynamicHeatingzones(context);
            // This step only edits tracked entities and does not call SaveChanges itself.
            ChangeDataContractOfExistingArchiveEntries(context);
        }

        /// <summary>
        /// Rewrites old data-contract namespaces and one renamed member inside each stored
        /// serialized profile, so archived entries can still be read with the current types.
        /// </summary>
        private void ChangeDataContractOfExistingArchiveEntries(Database context)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Changing all namespaces in the archiventries that they match the new directories");
            }

            // ToList loads every archive row into memory before editing, so the loop edits
            // materialized entities rather than a live query.
            foreach (var archiveentry in context.Archives.ToList())
            {
                // None of the replacement strings contains the text it replaces, so running Seed
                // again finds nothing left to change.
                archiveentry.SerializedProfile = archiveentry.SerializedProfile.Replace("http://schemas.datacontract.org/2004/07/Pridanex.HRSoft.UI.Infrastructure.UI.ViewModel.TemperatureChartViewModel", "http://schemas.datacontract.org/2004/07/Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel");
                // This is a plain text replace over the whole serialized text, so it also renames
                // any other occurrence of that word, not only a member name.
                archiveentry.SerializedProfile = archiveentry.SerializedProfile.Replace("BeforeSolderInspection", "PreSolderingInspection");
                archiveentry.SerializedProfile = archiveentry.SerializedProfile.Replace("http://schemas.datacontract.org/2004/07/Pridanex.HRSoft.Framework.Entities", "http://schemas.datacontract.org/2004/07/Pridanex.HRSoft.Framework.Common.Entities");
                archiveentry.SerializedProfile = archiveentry.SerializedProfile.Replace("http://schemas.datacontract.org/2004/07/Pridanex.Modules.UI.Archive", "http://schemas.datacontract.org/2004/07/Pridanex.HRSoft.Framework.Modules.Archive.UI");
            }
        }

        /// <summary>
        /// Reshapes four template profiles by name: for the linear ones zones 1 and 2 are deleted
        /// and zones 3/4 and 6/7 become T1/T2; for the bended-once ones zone 2 is deleted, zone 1
        /// is set to 200 and 140, and zones 3/4 and 6/7 become T2/T3.
        /// </summary>
        private static void ProfileTemeplatesDynamicHeatingzones(Database context)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Change the number of Timezones of the templateProfiles");
            }
            // The profile type column is a byte, so the enum is cast to match; both Includes load
            // zones and their heater configs in one query.
            var profilesAll =
                context.Profiles.Where(p => p.ProfileType == (byte)ProfileType.Template)
                    .Include(p => p.TimeZones)
                    .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig)).ToList();

            //LF basic – linear LF
            //linear T1: 180°C, T2 -
            var profileLfLinear = profilesAll.FirstOrDefault(x => x.ProfileName == "LF basic – linear");

            // Zone 1 of this profile is the marker for the whole method: once it is gone, nothing
            // below runs, including the other three profiles and SaveChanges.
            var timezone1 = profileLfLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 1);
            if (timezone1 == null)
            {
                // If the first timezone doesn´t exist, the templates have already been changed
                return;
            }
            var timezone2 = profileLfLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 2);
            var timezone3 = profileLfLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 3);
            // Example for this profile: zone 3 gets time value 180 and the name T1, and zone 6
            // gets the same, so each pair 3/4 and 6/7 now reads T1, T2.
            timezone3.TimeValue = 180;
            timezone3.TimeZoneName = "T1";
            profileLfLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 4).TimeZoneName = "T2";
            var timezone6 = profileLfLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 6);
            timezone6.TimeValue = 180;
            timezone6.TimeZoneName = "T1";
            profileLfLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 7).TimeZoneName = "T2";

            if (timezone1 != null)
            {
                // Remove on the context set marks the zone for deletion from the database, not
                // just detachment from the profile's collection.
                context.TimeZones.Remove(timezone1);
            }
            if (timezone2 != null)
            {
                context.TimeZones.Remove(timezone2);
            }

            //SnPb basic – linear SnPb
            //linear T1: 150°C, T2 -
            var profilSnPbLinear = profilesAll.FirstOrDefault(x => x.ProfileName == "SnPb basic - linear");

            timezone1 = profilSnPbLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 1);
            timezone2 = profilSnPbLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 2);
            var timezone3SnPb = profilSnPbLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 3);
            // Same pattern as the lead-free linear profile, but with 150 in place of 180.
            timezone3SnPb.TimeValue = 150;
            timezone3SnPb.TimeZoneName = "T1";
            profilSnPbLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 4).TimeZoneName = "T2";
            var timezone6SnPb = profilSnPbLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 6);
            timezone6SnPb.TimeValue = 150;
            timezone6SnPb.TimeZoneName = "T1";
            profilSnPbLinear.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 7).TimeZoneName = "T2";

            if (timezone1 != null)
            {
                context.TimeZones.Remove(timezone1);
            }
            if (timezone2 != null)
            {
                context.TimeZones.Remove(timezone2);
            }

            //LF basic – bended once LF
            //T1: 200°C, 140s
            //T2: 62(Begin) -> 62(End)
            //T3: 131(Begin) -> 131(End)
            var profileLfBendOnce = profilesAll.FirstOrDefault(x => x.ProfileName == "LF basic – bended once");
            // Zone 1 is kept here and changed in place, which is why only zone 2 is removed for
            // the bended-once profiles.
            timezone1 = profileLfBendOnce.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 1);
            timezone1.Temperature = 200;
            timezone1.TimeValue = 140;
            timezone2 = profileLfBendOnce.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 2);
            var timezone3BendOnce = profileLfBendOnce.TimeZones.First(x => x.TimeZoneNumber == 3);
            timezone3BendOnce.TimeValue = 62;
            timezone3BendOnce.TimeZoneName = "T2";
            profileLfBendOnce.TimeZones.First(x => x.TimeZoneNumber == 4).TimeZoneName = "T3";
            var timezone6LF = profileLfBendOnce.TimeZones.First(x => x.TimeZoneNumber == 6);
            timezone6LF.TimeValue = 131;
            timezone6LF.TimeZoneName = "T2";
            profileLfBendOnce.TimeZones.First(x => x.TimeZoneNumber == 7).TimeZoneName = "T3";

            if (timezone2 != null)
            {
                context.TimeZones.Remove(timezone2);
            }

            //SnPb basic – bended once SnPb
            //T1: 200°C, 140s
            //T2: 62(Begin) -> 62(End)
            //T3: 131(Begin) -> 131(End)
            var profilesSnPbBendOnce = profilesAll.FirstOrDefault(x => x.ProfileName == "SnPb basic – bended once");
            // Zone 2 is looked up before zone 1 here, but the order makes no difference because
            // neither lookup changes data.
            timezone2 = profilesSnPbBendOnce.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 2);
            timezone1 = profilesSnPbBendOnce.TimeZones.FirstOrDefault(x => x.TimeZoneNumber == 1);
            timezone1.Temperature = 200;
            timezone1.TimeValue = 140;
            var timezone3SnPbBendOnce = profilesSnPbBendOnce.TimeZones.First(x => x.TimeZoneNumber == 3);
            timezone3SnPbBendOnce.TimeValue = 62;
            timezone3SnPbBendOnce.TimeZoneName = "T2";
            profilesSnPbBendOnce.TimeZones.First(x => x.TimeZoneNumber == 4).TimeZoneName = "T3";
            var timezone6SnPbBendOnce = profilesSnPbBendOnce.TimeZones.First(x => x.TimeZoneNumber == 6);
            timezone6SnPbBendOnce.TimeValue = 131;
            timezone6SnPbBendOnce.TimeZoneName = "T2";
            profilesSnPbBendOnce.TimeZones.First(x => x.TimeZoneNumber == 7).TimeZoneName = "T3";

            if (timezone2 != null)
            {
                context.TimeZones.Remove(timezone2);
            }
            // One SaveChanges writes the deletions and edits of all four profiles together;
            // returning early at the guard skips it entirely.
            context.SaveChanges();
        }

        /// <summary>
        /// Gives each template profile one heater config, taken from its first zone, for all zones,
        /// and adds an initial-temperature zone numbered 0 to profiles that have exactly eight
        /// zones.
        /// </summary>
        private static void ProfileTemplatesCopyToAll(Database context)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Set all heaterConfigs of the templateProfiles as same object");
            }
            var profilesAll =
                context.Profiles.Where(p => p.ProfileType == (byte)ProfileType.Template)
                    .Include(p => p.TimeZones)
                    .Include(p => p.TimeZones.Select(tz => tz.HeaterConfig)).ToList();

            // First() throws when a template has no zones, so each template must hold at least one
            // zone.
            foreach (var profile in profilesAll)
            {
                // get the header config of the first timezone to get one heaterconfig for all timezones
                var sharedHeaterConfig = profile.TimeZones.First().HeaterConfig;
                // The count check keeps the added zone from being created twice: after one run the
                // profile has nine zones and is skipped.
                if (profile.TimeZones.Count == 8)
                {
                    // The new zone gets a fresh key, 60 as temperature and 20 as time value, and
                    // the shared config, since it is added after that config was read.
                    profile.TimeZones.Add(new TimeZone
                    {
                        TimeZoneID = Guid.NewGuid(),
                        Temperature = 60,
                        ProfileID = profile.ProfileID,
                        TimeValue = 20,
                        TimeZoneType = (byte)PridanexTimeZoneType.InitialTemperature,
                        TimeZoneNumber = 0,
                        TimeZoneName = "Tinit",
                        HeaterConfig = sharedHeaterConfig
                    });

                }


                // This loop also covers the zone just added, so every zone, old and new, ends up
                // pointing to the same heater config object.
                foreach (var zone in profile.TimeZones)
                {
                    zone.HeaterConfig = sharedHeaterConfig;
                }
            }

            foreach (var profile in profilesAll)
            {
                // AddOrUpdate matches each profile by its key, so loaded profiles are updated in
                // place rather than inserted again.
                context.Profiles.AddOrUpdate(profile);
            }

            context.SaveChanges();
        }
    }
}
