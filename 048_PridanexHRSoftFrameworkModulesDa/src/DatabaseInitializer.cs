/*
 * Seeds a newly created Entity Framework database with two users, two roles with their
 * permissions, and eleven heating profiles: three defaults and eight templates. Seed creates and
 * saves both users first, then passes the tracked User objects to the role and profile builders,
 * which link them through navigation collections and save again. Each profile builder assembles
 * one Profile with its placer position, image-processing parameters and time zones, links it to
 * the administrator, adds it to the context and calls SaveChanges. A static HeaterConfig cache
 * gives all time zones of one profile a single heater configuration and is cleared after each
 * profile is saved, so every builder must build all its zones, save, and reset in that order.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Reflection;
using TimeZone = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities.TimeZone;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework
{
    /// <summary>
    /// Because the class derives from EF6's CreateDatabaseIfNotExists, Seed runs only when this
    /// initializer creates the database. A database that already exists is left as it is and
    /// receives none of these rows. Every builder below is private and is reached only through
    /// Seed.
    /// </summary>
    public class DatabaseInitializer : CreateDatabaseIfNotExists<Database>
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection during static
        /// initialization, so every message from this class is logged under the DatabaseInitializer
        /// name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is a per-profile cache. CreateHeaterConfig fills it, and each profile builder sets
        /// it back to null after its SaveChanges. Because the field is static, all instances and
        /// threads share it, and while it holds a value every time zone that is built receives that
        /// same object.
        /// </summary>
        private static HeaterConfig _heaterConfig;
        
        /// <summary>
        /// Entity Framework calls this with the newly created context. The builders run in a fixed
        /// order: users, then roles, then three default profiles, then eight templates. Each
        /// builder calls SaveChanges itself, so the rows are written in many separate saves rather
        /// than one.
        /// </summary>
        protected override void Seed(Database context)
        {
            // The debug level is checked before each Debug call, and every builder in this class
            // uses the same guard.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Create default Data for the DB");
            }

            base.Seed(context);

            // Both users are created and saved first because the role and profile builders only
            // link to these tracked User objects and never create users of their own. Swapping
            // these calls with the ones below would pass objects that are not yet tracked or
            // saved.
            User adminUser = CreatePridanexAdminUser(context);
            User workerUser = CreateWorkerUser(context);

            // Roles must come after the users, because each role's Users list and each user's
            // Roles collection are filled with the two objects returned above.
            CreateDefaultRoles(context, adminUser, workerUser);
            // The three default profiles are written one after another. Each call ends by clearing
            // _heaterConfig, so no HeaterConfig object carries over from one profile to the next.
            CreateDefaultProfilesLFBlendedLinear(context, adminUser, workerUser);
            CreateDefaultProfilesLFLinear1K(context, adminUser, workerUser);
            CreateDefaultProfilesLFDoubleBended(context, adminUser, workerUser);
            // The eight templates follow the defaults, in the order fixed inside
            // CreateTemplateProfiles.
            CreateTemplateProfiles(context, adminUser, workerUser);
        }

        /// <summary>
        /// If the cache holds a HeaterConfig, that object is returned. Otherwise a new one is built
        /// with a fresh Guid and stored. Within one profile this makes every time zone point to one
        /// instance, which the context tracks as a single entity. After the builder resets the
        /// field, the next profile gets a new object with a new HeaterConfigID.
        /// </summary>
        private static HeaterConfig CreateHeaterConfig()
        {
            // A non-null field is returned as it is, with no check of which profile it was made
            // for. This is what lets all the zones of one profile share the object.
            if (_heaterConfig != null)
            {
                return _heaterConfig;
            }

            // Every instance gets the same constant values and only HeaterConfigID differs. Each
            // profile builder uses one instance, so the eleven profiles produce eleven separate
            // heater configurations with identical settings.
            _heaterConfig = new HeaterConfig
            {
                HeaterConfigID = Guid.NewGuid(),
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
                IR2FanBalance = 80,
                IREnabled = true,
                PipetteHeatingEnabled = false,
                TopInnerZoneEnabled = true,
                TopOuterZoneEnabled = true
            };
            return _heaterConfig;
        }

        /// <summary>
        /// Builds the three administrator permissions, all with HasPermission true, and links them
        /// to the given role in both directions: each Permission.Roles holds the role, and
        /// role.Permissions is set to the list. The method returns that same list. Nothing is saved
        /// here; the permissions reach the database when CreateDefaultRoles adds the role and calls
        /// SaveChanges.
        /// </summary>
        private ICollection<Permission> CreateAdminPermissions(Role role)
        {
            var permissions = new List<Permission>();
            // All three permissions share this one List<Role> instance, so adding a role to any
            // permission's Roles later would change the Roles of all three.
            var roles = new List<Role> {role};

            // PermissionName takes the enum member's name through ToString, for example
            // ManualModeToolbar, so the stored text changes if the enum member is renamed.
            // Description holds a separate key string and is not derived from the enum.
            var permission1 = new Permission
            {
                Roles = roles,
                Description = "ManualModeToolbarPermissionKey",
                HasPermission = true,
                PermissionName = PridanexPermissionName.ManualModeToolbar.ToString(),
                PermissionID = Guid.NewGuid()
            };

            var permission2 = new Permission
            {
                Roles = roles,
                Description = "ProfileManagementPermissionKey",
                HasPermission = true,
                PermissionName = PridanexPermissionName.ProfileManagement.ToString(),
                PermissionID = Guid.NewGuid()
            };

            var permission3 = new Permission
            {
                Roles = roles,
                Description = "EditUserPermissionKey",
                HasPermission = true,
                PermissionName = PridanexPermissionName.EditUser.ToString(),
                PermissionID = Guid.NewGuid()
            };

            // The list ends with exactly three entries, in the order ManualModeToolbar,
            // ProfileManagement, EditUser.
            permissions.Add(permission1);
            permissions.Add(permission2);
            permissions.Add(permission3);

            // role.Permissions already points at this list when the method returns, and the caller
            // then assigns the same reference again.
            role.Permissions = permissions;

            return permissions;
        }

        /// <summary>
        /// Builds and saves the default profile Basic LF - Bent Linear. First it creates the
        /// Profile with its scalar settings, then attaches one PlacerPosition and one
        /// ImageProcessingParameter and appends nine time zones numbered 0 to 8. It then links the
        /// profile to the administrator, saves it and clears the heater cache. The other two
        /// default builders follow exactly this layout and differ only in names and zone values.
        /// </summary>
        private void CreateDefaultProfilesLFBlendedLinear(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating default Profiles (LFBlendedLinear)");
            }

            // ProfileID is generated on the client so the time zones below can copy it into their
            // own ProfileID before anything is saved. The default profiles use ProfileType 2 and
            // ProcessSteps 15 and leave IsSynchronized unset. The templates use 1, 31 and true
            // instead.
            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 2,
                TemperaturLiquid = 217,
                TempraturePipette = 210,
                HeadPosition = 50,
                Sensor = 1,
                ProfileName = "Basic LF - Bent Linear",
                BoardName = "Mainly medium",
                ComponentName = "High mass",
                ProcessSteps = 15
            };

            // The child points back to its profile through Profile, so the single placer position
            // is linked on both sides before the object graph is added to the context.
            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            // This is the same two-way link as for the placer position. The threshold values 123
            // and 111 and ShowOverlap true are identical in all eleven profiles.
            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            // TimeZone here is the entity type, through the alias at the top of the file, rather
            // than System.TimeZone, which the System import would also bring into scope. ProfileID
            // is set explicitly and the zone is also added to profile.TimeZones, so the key and
            // the navigation agree. CreateHeaterConfig is called for every zone, but only the
            // first call in a profile creates an object.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            // Zones 1 and 2 both use TimeZoneType 1. In all eleven profiles the type follows the
            // number the same way: 0 to 0, 1 and 2 to 1, 3 to 2, 4 to 4, 5 to 6, 6 to 3, 7 to 5,
            // and 8 to 7. The number alone therefore fixes the type.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 100,
                ProfileID = profile.ProfileID,
                TimeValue = 40,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 200,
                ProfileID = profile.ProfileID,
                TimeValue = 100,
                TimeZoneType = 1,
                TimeZoneNumber = 2,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 80,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            // Zones 6, 7 and 8 repeat the temperature, time and name of zones 3, 4 and 5 (240/80
            // T3, 240/20 T4, 120/60 T5) but carry their own types 3, 5 and 7. The time values of
            // zones 0 to 5 add up to 20+40+100+80+20+60 = 320.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 80,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            // The profile is linked to the administrator on both sides of the many-to-many
            // relation, so both collections must already be non-null on these objects. The worker
            // user is not linked to any profile.
            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            // Adding the profile makes the context track the whole new graph reachable from it:
            // the placer position, the image parameters, the time zones and the shared heater
            // config. The administrator is already tracked from its own save, so it is not
            // inserted again.
            context.Profiles.Add(profile);
            // Saving once per profile writes this profile together with all its child rows in a
            // single save, before the next builder starts.
            context.SaveChanges();
            // The cache must be cleared before the next profile builder runs. Without this line,
            // the next profile's zones would reuse this HeaterConfig object, which is already
            // saved under this profile. If SaveChanges throws, this line is not reached and the
            // static field keeps the object.
            _heaterConfig = null;
        }

        /// <summary>
        /// Builds and saves the default profile Basic LF - Double Bent with the same structure as
        /// the bent-linear default: nine zones numbered 0 to 8, a link to the administrator, one
        /// save and a cache reset.
        /// </summary>
        private void CreateDefaultProfilesLFDoubleBended(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating default Profiles (LFDoubleBended)");
            }

            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 2,
                TemperaturLiquid = 217,
                TempraturePipette = 210,
                HeadPosition = 50,
                Sensor = 1,
                ProfileName = "Basic LF - Double Bent",
                BoardName = "Medium and heavy mass",
                ComponentName = "High mass",
                ProcessSteps = 15
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            // Compared with the bent-linear default, zone 1 runs higher and longer (170 for 110)
            // and zone 2 is shorter (60). Zones 3 and 6 run for 85 and zones 5 and 8 for 100. The
            // time values of zones 0 to 5 add up to 20+110+60+85+20+100 = 395.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 170,
                ProfileID = profile.ProfileID,
                TimeValue = 110,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 200,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 1,
                TimeZoneNumber = 2,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 85,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 100,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            // Zones 6 to 8 copy zones 3 to 5 exactly: 240/85 T3, 240/20 T4 and 120/100 T5, each
            // with the type its number maps to.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 85,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 100,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;
        }

        /// <summary>
        /// Builds and saves Basic LF - Linear 1K. Apart from its names and a time of 40 in zones 3
        /// and 6, its nine zones match the bent-linear default value for value.
        /// </summary>
        private void CreateDefaultProfilesLFLinear1K(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating default Profiles (LFLinear1K)");
            }

            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 2,
                TemperaturLiquid = 217,
                TempraturePipette = 210,
                HeadPosition = 50,
                Sensor = 1,
                ProfileName = "Basic LF - Linear 1K",
                BoardName = "Low and medium mass",
                ComponentName = "Low and medium mass",
                ProcessSteps = 15
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 100,
                ProfileID = profile.ProfileID,
                TimeValue = 40,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 200,
                ProfileID = profile.ProfileID,
                TimeValue = 100,
                TimeZoneType = 1,
                TimeZoneNumber = 2,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 40,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            // Zone 6 repeats zone 3 (240 for 40), just as zones 7 and 8 repeat zones 4 and 5.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 40,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;
        }

        /// <summary>
        /// Creates the Administrator and DefaultUser roles, links each one to a single user in both
        /// directions, fills in their permissions and saves both roles in one SaveChanges. The
        /// users were saved earlier, so this save inserts the roles, the three administrator
        /// permissions and the user-role links.
        /// </summary>
        private void CreateDefaultRoles(Database context, User adminUser, User workerUser)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating default Roles for Admin and StandardUser");
            }

            // Users is a new list holding only the administrator. The role is also added to
            // adminUser.Roles just below, so both sides of the navigation agree before saving.
            var role = new Role
            {
                RoleID = Guid.NewGuid(),
                RoleName = "Administrator",
                Users = new List<User> {adminUser}
            };

            adminUser.Roles.Add(role);
            // The permissions are built after the role exists because each Permission stores the
            // role in its Roles list.
            role.Permissions = CreateAdminPermissions(role);

            var role2 = new Role
            {
                RoleID = Guid.NewGuid(),
                RoleName = "DefaultUser",
                Users = new List<User> {workerUser}
            };

            workerUser.Roles.Add(role2);
            // CreateWorkerPermissions returns an empty list, so DefaultUser starts with no
            // permissions at all.
            role2.Permissions = CreateWorkerPermissions(role2);

            // Only the roles are added explicitly. The permissions become tracked because they can
            // be reached through role.Permissions.
            context.Roles.Add(role);
            context.Roles.Add(role2);
            // Both roles are written in one save. If it fails, the two users already saved by
            // their own builders remain in the database.
            context.SaveChanges();
        }

        /// <summary>
        /// Creates the administrator account with username Admin and a new Guid and saves it at
        /// once. The returned object is therefore tracked when roles and profiles are linked to it
        /// later, and its Roles and Profiles collections must be non-null for those links.
        /// </summary>
        private User CreatePridanexAdminUser(Database context)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating default Admin");
            }

            var adminUser = new User
            {
                FirstName = "Pridanex",
                LastName = "Administrator",
                Username = "Admin",
                UserID = Guid.NewGuid(),
                Password = ""
            };
            context.Users.Add(adminUser);
            context.SaveChanges();
            return adminUser;
        }

        /// <summary>
        /// Builds and saves the template LF basic – bended once. It has eight zones numbered 0, 1
        /// and 3 to 8; there is no zone 2, so TimeZoneNumber is not contiguous. It uses the
        /// template settings: ProfileType 1, ProcessSteps 31 and IsSynchronized true.
        /// </summary>
        private void CreateTemplateLFBasicBendedOnce(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating templateProfile LFBasicBendedOnce");
            }

            // All four LF templates use 220 for liquid and 235 for pipette, while the three
            // defaults use 217 and 210.
            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 1,
                TemperaturLiquid = 220,
                TempraturePipette = 235,
                HeadPosition = 50,
                Sensor = 1,
                IsSynchronized = true,
                ProfileName = "LF basic – bended once",
                BoardName = "Medium mass",
                ComponentName = "Medium and high mass",
                ProcessSteps = 31
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 200,
                ProfileID = profile.ProfileID,
                TimeValue = 140,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            // After the gap, the zone numbered 3 is named T2 and zone 4 is named T3, so the names
            // run one behind the numbers. Zone 5 keeps the name T5.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 62,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            // Zone 6 takes the 240 temperature and the T2 name of zone 3 but has a time of 131
            // instead of 62. This differs from the profiles where zone 6 repeats zone 3 exactly.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 131,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;

        }

        /// <summary>
        /// Builds and saves LF basic– bended twice: nine zones numbered 0 to 8, with zones 6 to 8
        /// repeating zones 3 to 5 exactly (240/50, 240/20, 120/60).
        /// </summary>
        private void CreateTemplateLFBasicBendedTwice(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating templateProfile LFBasicBendedTwice");
            }

            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 1,
                TemperaturLiquid = 220,
                TempraturePipette = 235,
                HeadPosition = 50,
                Sensor = 1,
                IsSynchronized = true,
                ProfileName = "LF basic– bended twice",
                BoardName = "High mass",
                ComponentName = "Sensitive and hight mass",
                ProcessSteps = 31
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            // Zones 1 to 3 climb through 175, 215 and 240 over times of 115, 53 and 50. The time
            // values of zones 0 to 5 add up to 20+115+53+50+20+60 = 318.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 175,
                ProfileID = profile.ProfileID,
                TimeValue = 115,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 215,
                ProfileID = profile.ProfileID,
                TimeValue = 53,
                TimeZoneType = 1,
                TimeZoneNumber = 2,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 50,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 50,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;
        }

        /// <summary>
        /// Builds and saves LF basic – linear, which has seven zones: 0, then 3 to 8. Zones 1 and 2
        /// are absent, so Tinit at 60 is followed directly by zone 3, which holds 240 for a time of
        /// 180.
        /// </summary>
        private void CreateTemplateLFBasicLinear(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating templateProfile LFBasicLinear");
            }

            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 1,
                TemperaturLiquid = 220,
                TempraturePipette = 235,
                HeadPosition = 50,
                Sensor = 1,
                IsSynchronized = true,
                ProfileName = "LF basic – linear",
                BoardName = "Low and medium mass",
                ComponentName = "Low and medium mass",
                ProcessSteps = 31
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            // The names restart here: number 3 is named T1 and number 4 is named T2. TimeZoneType
            // still follows the number, with 2 for zone 3 and 4 for zone 4, as in every other
            // profile.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 180,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            // Zone 6 repeats zone 3 (240 for 180) under the same name, T1.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 180,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;
        }

        /// <summary>
        /// Builds and saves LF basic- soak zone. Its nine zones, numbered 0 to 8, step through 60,
        /// 180, 205 and 240, and zones 6 to 8 repeat zones 3 to 5 (240/44, 240/20, 120/60).
        /// </summary>
        private void CreateTemplateLFbasicSoakZone(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating templateProfile LFbasicSoakZone");
            }

            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 1,
                TemperaturLiquid = 220,
                TempraturePipette = 235,
                HeadPosition = 50,
                Sensor = 1,
                IsSynchronized = true,
                ProfileName = "LF basic- soak zone",
                BoardName = "Universal",
                ComponentName = "Medium and high mass",
                ProcessSteps = 31
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            // The time values of zones 0 to 5 add up to 20+120+71+44+20+60 = 335.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 180,
                ProfileID = profile.ProfileID,
                TimeValue = 120,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 205,
                ProfileID = profile.ProfileID,
                TimeValue = 71,
                TimeZoneType = 1,
                TimeZoneNumber = 2,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 44,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 44,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 240,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;
        }

        /// <summary>
        /// Runs the eight template builders one after another: four with LF names, then four with
        /// SnPb names. Each one saves its own profile and clears the heater cache, so the order
        /// only decides the order in which the profiles are saved.
        /// </summary>
        private void CreateTemplateProfiles(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating template Profiles...");
            }

            CreateTemplateLFBasicLinear(context, admin, worker);
            CreateTemplateLFBasicBendedOnce(context, admin, worker);
            CreateTemplateLFBasicBendedTwice(context, admin, worker);
            CreateTemplateLFbasicSoakZone(context, admin, worker);
            CreateTemplateSnpbBasicLinear(context, admin, worker);
            CreateTemplateSnpbBasicBendedOnce(context, admin, worker);
            CreateTemplateSnPbBasicBendedTwice(context, admin, worker);
            CreateTemplateSnPnSoakZone(context, admin, worker);
        }

        /// <summary>
        /// Builds and saves SnPb basic – bended once. Like the LF bended-once template, it has
        /// eight zones with no number 2, and numbers 3 and 4 are named T2 and T3. Its zones peak at
        /// 210 instead of 240.
        /// </summary>
        private void CreateTemplateSnpbBasicBendedOnce(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating templateProfile SnpbBasicBendedOnce");
            }

            // The SnPb linear and bended-once templates use 185 for liquid and 205 for pipette,
            // while the SnPb bended-twice and soak-zone templates use 205 and 185.
            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 1,
                TemperaturLiquid = 185,
                TempraturePipette = 205,
                HeadPosition = 50,
                Sensor = 1,
                IsSynchronized = true,
                ProfileName = "SnPb basic – bended once",
                BoardName = "Medium mass",
                ComponentName = "Medium and high mass",
                ProcessSteps = 31
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 165,
                ProfileID = profile.ProfileID,
                TimeValue = 105,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 69,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            // Zone 6 keeps zone 3's temperature of 210 and its name T2 but has a time of 124
            // rather than 69. This mirrors the split between zones 3 and 6 in the LF bended-once
            // template.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 124,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;
        }

        /// <summary>
        /// Builds and saves SnPb basic – bended twice. Its nine zones, numbered 0 to 8, rise
        /// through 60, 160, 180 and 210, and zones 6 to 8 repeat zones 3 to 5 (210/60, 210/20,
        /// 120/60).
        /// </summary>
        private void CreateTemplateSnPbBasicBendedTwice(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating templateProfile SnPbBasicBendedTwice");
            }

            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 1,
                TemperaturLiquid = 205,
                TempraturePipette = 185,
                HeadPosition = 50,
                Sensor = 1,
                IsSynchronized = true,
                ProfileName = "SnPb basic – bended twice",
                BoardName = "High mass",
                ComponentName = "Sensitive and high mass",
                ProcessSteps = 31
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            // The time values of zones 0 to 5 add up to 20+100+27+60+20+60 = 287.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 160,
                ProfileID = profile.ProfileID,
                TimeValue = 100,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 180,
                ProfileID = profile.ProfileID,
                TimeValue = 27,
                TimeZoneType = 1,
                TimeZoneNumber = 2,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;
        }

        /// <summary>
        /// Builds and saves SnPb basic - linear. It uses the same seven-zone layout as the LF
        /// linear template (0, then 3 to 8, with no zones 1 or 2), with 210 in place of 240 and a
        /// time of 150 in place of 180.
        /// </summary>
        private void CreateTemplateSnpbBasicLinear(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating templateProfile SnpbBasicLinear");
            }

            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 1,
                TemperaturLiquid = 185,
                TempraturePipette = 205,
                HeadPosition = 50,
                Sensor = 1,
                IsSynchronized = true,
                ProfileName = "SnPb basic - linear",
                BoardName = "Low and medium mass",
                ComponentName = "Low and medium mass",
                ProcessSteps = 31
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            // The highest zone temperature in this profile is 210, below MaxTemperature 260. No
            // zone in any of the eleven profiles goes above 240.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 150,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 150,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            _heaterConfig = null;
        }

        /// <summary>
        /// Builds and saves the profile named SnPb basic – soak zone. Its nine zones, numbered 0 to
        /// 8, rise through 60, 150, 175 and 210, and zones 6 to 8 repeat zones 3 to 5 (210/44,
        /// 210/20, 120/60).
        /// </summary>
        private void CreateTemplateSnPnSoakZone(Database context, User admin, User worker)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating templateProfile SnPnSoakZone");
            }

            var profile = new Profile
            {
                ProfileID = Guid.NewGuid(),
                Adapter = 0,
                InitialTemperature = 60,
                MaxTemperature = 260,
                ProfileType = 1,
                TemperaturLiquid = 205,
                TempraturePipette = 185,
                HeadPosition = 50,
                Sensor = 1,
                IsSynchronized = true,
                ProfileName = "SnPb basic – soak zone",
                BoardName = "Universal",
                ComponentName = "Medium and high mass",
                ProcessSteps = 31
            };

            profile.PlacerPosition = new PlacerPosition()
            {
                PlacerPosID = Guid.NewGuid(),
                PlaceDipMode = 1,
                PlacerMode = 1,
                Profile = profile
            };

            profile.ImageProcessingParameter = new ImageProcessingParameter()
            {
                ImageProcessingParametersID = Guid.NewGuid(),
                ThresholdRedLowerBoundary = 123,
                ThreshouldGreenLowerBoundary = 111,
                ShowOverlap = true,
                Profile = profile
            };

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 60,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 0,
                TimeZoneNumber = 0,
                TimeZoneName = "Tinit",
                HeaterConfig = CreateHeaterConfig()
            });

            // The time values of zones 0 to 5 add up to 20+90+71+44+20+60 = 305.
            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 150,
                ProfileID = profile.ProfileID,
                TimeValue = 90,
                TimeZoneType = 1,
                TimeZoneNumber = 1,
                TimeZoneName = "T1",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 175,
                ProfileID = profile.ProfileID,
                TimeValue = 71,
                TimeZoneType = 1,
                TimeZoneNumber = 2,
                TimeZoneName = "T2",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 44,
                TimeZoneType = 2,
                TimeZoneNumber = 3,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 4,
                TimeZoneNumber = 4,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 6,
                TimeZoneNumber = 5,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 44,
                TimeZoneType = 3,
                TimeZoneNumber = 6,
                TimeZoneName = "T3",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 210,
                ProfileID = profile.ProfileID,
                TimeValue = 20,
                TimeZoneType = 5,
                TimeZoneNumber = 7,
                TimeZoneName = "T4",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.TimeZones.Add(new TimeZone()
            {
                TimeZoneID = Guid.NewGuid(),
                Temperature = 120,
                ProfileID = profile.ProfileID,
                TimeValue = 60,
                TimeZoneType = 7,
                TimeZoneNumber = 8,
                TimeZoneName = "T5",
                HeaterConfig = CreateHeaterConfig()
            });

            profile.Users.Add(admin);
            admin.Profiles.Add(profile);

            context.Profiles.Add(profile);
            context.SaveChanges();
            // This is the last profile Seed writes, so when seeding completes without an exception
            // the static cache is left null.
            _heaterConfig = null;
        }

        /// <summary>
        /// Returns a new, empty list and leaves the role unchanged, so role2.Permissions is set
        /// only by the caller's assignment.
        /// </summary>
        private ICollection<Permission> CreateWorkerPermissions(Role worker)
        {
            return new List<Permission>();
        }

        /// <summary>
        /// Creates the StandardUser account and saves it before returning, in the same way as
        /// CreatePridanexAdminUser. The returned object is later added only to the DefaultUser
        /// role, and no profile is linked to it.
        /// </summary>
        private User CreateWorkerUser(Database context)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating default StandardUser");
            }

            var workerUser = new User
            {
                FirstName = "Default",
                LastName = "User",
                Username = "StandardUser",
                UserID = Guid.NewGuid(),
                Password = ""
            };

            context.Users.Add(workerUser);
            context.SaveChanges();
            return workerUser;
        }
    }
}
