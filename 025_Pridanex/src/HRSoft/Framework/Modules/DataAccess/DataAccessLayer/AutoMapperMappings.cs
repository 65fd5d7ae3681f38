/*
 * Registers AutoMapper maps in both directions between the Entity Framework classes and the
 * framework's entity interfaces, all in AutoMapper's static Mapper configuration. CreateMapping
 * runs each per-entity registration and then validates the whole configuration. Maps into the EF
 * classes copy the interface ID into that class's own key column. Maps back build the concrete
 * entity through its ID constructor, fill related collections in AfterMap, and clear HasChanged
 * last, so a freshly loaded entity starts out unmodified. The private Convert helpers call
 * Mapper.Map for child items from inside those AfterMap steps, so the child maps are looked up
 * only when a mapping actually runs.
 */
namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer
{
    using AutoMapper;
    using Common.Entities;
    using Common.Interfaces.Entities;
    using Common.Interfaces.Enums;
    using EntityFramework.Entities;
    using log4net;
    using Microsoft.Practices.ObjectBuilder2;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Keeps no state of its own except the logger; every map it registers lives in AutoMapper's
    /// global static configuration.
    /// </summary>
    internal static class AutoMapperMappings
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Must run before any Mapper.Map call that uses these types. Each registration is a
        /// separate CreateMap call, and cross-references between maps are resolved only at map
        /// time, so the order of the calls below does not matter for registration.
        /// </summary>
        internal static void CreateMapping()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating all Mappings...");
            }

            UserMapping();
            UserSettingsMapping();
            ProfileMapping();
            ImageProcessingParametersMapping();
            PlacerPositionMapping();
            GeneralDataMapping();
            TimeZoneMappings();
            HeaterConfigMappings();
            DocumentMappings();
            ContainerMappings();
            RoleMappings();
            PermissionMappings();
            ArchiveMappings();
            ErrorLogMappings();

            // Throws if any destination member of a registered map has no matching source and is
            // not ignored. This is why members such as Profile.Users or Document.Thumbnail are
            // explicitly ignored above: without the Ignore calls, startup would fail here.
            Mapper.AssertConfigurationIsValid();
        }

        private static void ArchiveMappings()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating ArchiveMappings");
            }

            // The interface's ID goes into the EF key column ArchiveID; other members are matched
            // by name.
            Mapper.CreateMap<Common.Interfaces.Entities.IPridanexArchiveEntity, Archive>()
                .ForMember(d => d.ArchiveID, o => o.MapFrom(src => src.ID))
                ;
            // Profile and UserName are ignored, so they stay as the PridanexArchiveEntity
            // constructor leaves them.
            Mapper.CreateMap<Archive, Common.Interfaces.Entities.IPridanexArchiveEntity>()
                .ForMember(d => d.BoardName, o => o.MapFrom(src => src.BoardName))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.Profile, o => o.Ignore())
                .ForMember(d => d.UserName, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.ArchiveID))
                .ConstructUsing(c => new PridanexArchiveEntity(c.ArchiveID))

                .AfterMap((c, s) =>
                {
                    // AfterMap runs after every member has been copied, so the entity ends
                    // unmarked whatever those copies did to the flag.
                    s.HasChanged = false;
                });
        }

        private static void ErrorLogMappings()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating ErrorLogMappings");
            }

            // Only the key is renamed here; the rest is matched by name into the ErrorLog row.
            Mapper.CreateMap<Common.Interfaces.Entities.IPridanexErrorLogEntity, ErrorLog>()
                .ForMember(d => d.ErrorLogID, o => o.MapFrom(src => src.ID))
                ;
            // The message, severity and error ID are ignored, so a loaded entity holds only what
            // the PridanexErrorLogEntity constructor sets.
            Mapper.CreateMap<ErrorLog, Common.Interfaces.Entities.IPridanexErrorLogEntity>()
                .ForMember(d => d.ID, o => o.MapFrom(src => src.ErrorLogID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ErrorMessage, o => o.Ignore())
                .ForMember(d => d.ErrorSeverity, o => o.Ignore())
                .ForMember(d => d.ErrorId, o => o.Ignore())
                .ConstructUsing(c => new PridanexErrorLogEntity(c.ErrorLogID))

                .AfterMap((c, s) =>
                {
                    s.HasChanged = false;
                });
        }

        private static void ContainerMappings()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating ContainerMappings");
            }

            Mapper.CreateMap<IPridanexContainerEntity, Container>()
                .ForMember(d => d.ContainerID, o => o.MapFrom(src => src.ID))
                ;
            // The constructor receives ContainerID, and ID is also mapped from the same column, so
            // both paths give the entity the same key.
            Mapper.CreateMap<Container, IPridanexContainerEntity>()
                .ConstructUsing(c => new PridanexContainerEntity(c.ContainerID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.ContainerID))
                .AfterMap((c, s) =>
                {
                    s.HasChanged = false;
                });
        }

        /// <summary>
        /// Each Convert helper goes through the global Mapper, so the child's own map runs in full,
        /// including its AfterMap. For example, a converted document also gets its HasChanged
        /// cleared. They are written as methods so they can be passed to List.ConvertAll as method
        /// groups.
        /// </summary>
        private static IPridanexDocumentEntity ConvertDocumentsToInterfaces(Document document)
        {
            return Mapper.Map<Document, IPridanexDocumentEntity>(document);
        }

        private static IPridanexPermissionEntity ConvertPermissionToInterfaces(Permission permission)
        {
            return Mapper.Map<Permission, IPridanexPermissionEntity>(permission);
        }

        private static IPridanexProfileEntity ConvertProfilesToInterfaces(Profile profile)
        {
            return Mapper.Map<Profile, IPridanexProfileEntity>(profile);
        }

        private static IPridanexTimeZoneEntity ConvertTimeZonesToInterfaces(TimeZone timeZone)
        {
            return Mapper.Map<TimeZone, IPridanexTimeZoneEntity>(timeZone);
        }

        private static IPridanexUserSettingsEntity ConvertUserSettingsToInterfaces(UserSetting userSetting)
        {
            return Mapper.Map<UserSetting, IPridanexUserSettingsEntity>(userSetting);
        }

        private static void DocumentMappings()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating DocumentMappings");
            }

            // The serialized document is stored in the Document1 column. Thumbnail is ignored in
            // both directions, so these maps never move a thumbnail.
            Mapper.CreateMap<IPridanexDocumentEntity, Document>()
                .ConstructUsing((ResolutionContext c) => new Document { })
                .ForMember(d => d.Document1, o => o.MapFrom(src => src.SerializedDocument))
                .ForMember(d => d.DocumentID, o => o.MapFrom(src => src.ID))
                .ForMember(d => d.Thumbnail, o => o.Ignore())
                .AfterMap((c, s) => { });
            Mapper.CreateMap<Document, IPridanexDocumentEntity>()
                .ConstructUsing(c => new PridanexDocumentEntity(c.DocumentID))
                .ForMember(d => d.SerializedDocument, o => o.MapFrom(src => src.Document1))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.DocumentID))
                .ForMember(d => d.Thumbnail, o => o.Ignore())

                .AfterMap((c, s) =>
                {
                    s.HasChanged = false;
                });
        }

        private static void GeneralDataMapping()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating GeneralDataMapping");
            }

            // Apart from the key, the members are matched by name.
            Mapper.CreateMap<IPridanexGeneralDataEntity, GeneralData>()
                .ForMember(d => d.GeneralDataID, o => o.MapFrom(src => src.ID));
            Mapper.CreateMap<GeneralData, IPridanexGeneralDataEntity>()
                .ConstructUsing(c => new PridanexGeneralDataEntity(c.GeneralDataID))
                .ForMember(d => d.ID, o => o.MapFrom(src => src.GeneralDataID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .AfterMap((c, s) =>
                {
                    s.HasChanged = false;
                });
        }

        private static void HeaterConfigMappings()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating HeaterConfigMappings");
            }

            // TimeZones is ignored toward the EF class because the interface carries only time
            // zone IDs, which cannot be mapped into the navigation collection.
            Mapper.CreateMap<IPridanexHeaterConfigEntity, HeaterConfig>()
                .ConstructUsing((ResolutionContext c) => new HeaterConfig { })
                .ForMember(d => d.TimeZones, o => o.Ignore())
                .ForMember(d => d.HeaterConfigID, o => o.MapFrom(src => src.ID))
                ;
            Mapper.CreateMap<HeaterConfig, IPridanexHeaterConfigEntity>()
                .ConstructUsing(c => new PridanexHeaterConfigEntity(c.HeaterConfigID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.TimeZones, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.HeaterConfigID))
                .AfterMap((c, s) =>
                {
                    // Turns the navigation collection into a list of TimeZoneID GUIDs. ToList
                    // throws if the collection is null, so a HeaterConfig must come with its
                    // TimeZones collection set.
                    s.TimeZones = new System.Collections.Generic.List<System.Guid>(c.TimeZones.ToList().ConvertAll(t => t.TimeZoneID));
                    s.HasChanged = false;
                });
        }

        private static void ImageProcessingParametersMapping()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating ImageProcessingParametersMapping");
            }

            // The Profile navigation property is ignored, so mapping parameters into the EF class
            // never attaches or replaces a profile.
            Mapper.CreateMap<ICalnoMexParametersEntity, ImageProcessingParameter>()
                .ForMember(d => d.Profile, o => o.Ignore())
                .ForMember(d => d.ImageProcessingParametersID, o => o.MapFrom(src => src.ID));
            Mapper.CreateMap<ImageProcessingParameter, ICalnoMexParametersEntity>()
                .ConstructUsing(c => new CalnoMexParametersEntity(c.ImageProcessingParametersID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.ImageProcessingParametersID))
                .AfterMap((c, s) =>
                {
                    s.HasChanged = false;
                });
        }

        /// <summary>
        /// Builds the placer entity directly: the key comes from PlacerPosID, and the two stored
        /// numbers are cast to their enum types. A C# enum cast does not check range, so a stored
        /// value with no named member passes through as an unnamed enum value. AutoMapper then
        /// fills the remaining members by name.
        /// </summary>
        private static IPridanexPlacerPositionEntity MapPlacerToInterface(PlacerPosition placerPosSource)
        {
            return new PridanexPlacerPositionEntity(placerPosSource.PlacerPosID)
            {
                PlaceDipMode = (PridanexPlaceDipModeType)placerPosSource.PlaceDipMode,
                PlacerMode = (Common.Interfaces.Enums.PridanexPlacerModeType)placerPosSource.PlacerMode,
                PlacerPosZ = placerPosSource.PlacerPosZ
            };
        }

        private static void PermissionMappings()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating PermissionMappings");
            }

            // Roles is ignored toward the EF class because the interface holds only role IDs.
            Mapper.CreateMap<IPridanexPermissionEntity, Permission>()
                .ForMember(d => d.Roles, o => o.Ignore())
                .ForMember(d => d.PermissionID, o => o.MapFrom(src => src.ID));
            Mapper.CreateMap<Permission, IPridanexPermissionEntity>()
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.Roles, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.PermissionID))
                .ConstructUsing(c => new PridanexPermissionEntity(c.PermissionID))

                .AfterMap((c, s) =>
                {
                    // A permission keeps only the IDs of its roles. The Role map, in turn, maps
                    // its permissions into full entities, so a Role-to-Permission chain stops at
                    // IDs instead of nesting roles again.
                    s.Roles = c.Roles.ToList().ConvertAll(r => r.RoleID);

                    s.HasChanged = false;
                });
        }

        private static void PlacerPositionMapping()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating PlacerPositionMapping");
            }

            Mapper.CreateMap<IPridanexPlacerPositionEntity, PlacerPosition>()
                .ForMember(d => d.Profile, o => o.Ignore())
                .ForMember(d => d.PlacerPosID, o => o.MapFrom(src => src.ID));
            Mapper.CreateMap<PlacerPosition, IPridanexPlacerPositionEntity>()
                .ForMember(d => d.ID, o => o.Ignore())
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ConstructUsing(MapPlacerToInterface)

                .AfterMap((c, s) =>
                {
                    s.HasChanged = false;
                });
        }

        private static void ProfileMapping()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating ProfileMapping");
            }

            // Four members have different names on each side, for example HeaterHeadPosition on
            // the interface and HeadPosition in the EF class. The reverse map below pairs the same
            // four members the other way round.
            Mapper.CreateMap<IPridanexProfileEntity, Profile>()
                .ForMember(d => d.ProfileID, o => o.MapFrom(src => src.ID))
                .ForMember(d => d.Users, o => o.Ignore())
                .ForMember(d => d.HeadPosition, o => o.MapFrom(src => src.HeaterHeadPosition))
                .ForMember(d => d.HeaterHeadType, o => o.MapFrom(src => src.HeaterHead))
                .ForMember(d => d.ObjectLensType, o => o.MapFrom(src => src.ObjectLens))
                .ForMember(d => d.PipetteType, o => o.MapFrom(src => src.Pipette))
                .AfterMap((c, s) => { })
                .ConstructUsing((ResolutionContext c) => new Profile { });
            // Documents, TimeZones and Users are ignored by member mapping and filled in AfterMap
            // instead. ProfileThumbnail has no source and stays as the constructor leaves it.
            Mapper.CreateMap<Profile, IPridanexProfileEntity>()
                .ConstructUsing(c => new PridanexProfileEntity(c.ProfileID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ProfileThumbnail, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.ProfileID))
                .ForMember(d => d.TimeZones, o => o.Ignore())
                .ForMember(d => d.HeaterHeadPosition, o => o.MapFrom(src => src.HeadPosition))
                .ForMember(d => d.Documents, o => o.Ignore())
                .ForMember(d => d.HeaterHead, o => o.MapFrom(src => src.HeaterHeadType))
                .ForMember(d => d.ObjectLens, o => o.MapFrom(src => src.ObjectLensType))
                .ForMember(d => d.Pipette, o => o.MapFrom(src => src.PipetteType))
                .ForMember(d => d.Users, o => o.Ignore())
                .AfterMap((c, s) =>
                {
                    // Documents and time zones become full entities through their own maps, while
                    // users are reduced to their UserID values.
                    s.Documents = c.Documents.ToList().ConvertAll(ConvertDocumentsToInterfaces);
                    s.TimeZones = c.TimeZones.ToList().ConvertAll(ConvertTimeZonesToInterfaces);
                    s.Users = c.Users.ToList().ConvertAll(u => u.UserID);

                    // These lines dereference HeaterConfig on every mapped time zone, so each time
                    // zone must have a HeaterConfig here.
                    s.Documents.ForEach(d => d.HasChanged = false);
                    s.TimeZones.ForEach(t => t.HasChanged = false);
                    s.TimeZones.ForEach(t => t.HeaterConfig.HasChanged = false);
                    // Each time zone was mapped separately, so each holds its own HeaterConfig
                    // instance. For example, three time zones that all have heater config ID X
                    // start with three distinct objects; after this loop all three reference the
                    // first one, so a change made through any of them is seen by all. The Count
                    // check keeps First from running on an empty list. If the IDs differ, the
                    // copies stay separate.
                    if (s.TimeZones.Count > 0 && s.TimeZones.All(tz => tz.HeaterConfig.ID == s.TimeZones.First().HeaterConfig.ID))
                    {
                        var config = s.TimeZones.First().HeaterConfig;
                        foreach (var tz in s.TimeZones)
                        {
                            tz.HeaterConfig = config;
                            // The flags are cleared again after the reassignment, so the new
                            // reference does not leave the time zone or its config marked,
                            // whatever the setter does.
                            tz.HeaterConfig.HasChanged = false;
                            tz.HasChanged = false;
                        }
                    }

                    // The profile itself is cleared last, after all child changes above.
                    s.HasChanged = false;
                });
        }

        private static void RoleMappings()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating RoleMappings");
            }

            // Users is ignored toward the EF class; the interface side maps no users for roles at
            // all.
            Mapper.CreateMap<IPridanexRoleEntity, Role>()
                .ForMember(d => d.Users, o => o.Ignore())
                .ForMember(d => d.RoleID, o => o.MapFrom(src => src.ID));
            Mapper.CreateMap<Role, IPridanexRoleEntity>()
                .ConstructUsing(c => new PridanexRoleEntity(c.RoleID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.RoleID))
                .ForMember(d => d.Permissions, o => o.Ignore())

                .AfterMap((c, s) =>
                {
                    // Each permission goes through the Permission map, so it carries only role IDs
                    // and ends unmarked.
                    s.Permissions = c.Permissions.ToList().ConvertAll(ConvertPermissionToInterfaces);

                    s.HasChanged = false;
                });
        }

        private static void TimeZoneMappings()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating TimeZoneMappings");
            }

            // The HeaterConfig navigation property is not set here; only the foreign key is
            // copied, in AfterMap below.
            Mapper.CreateMap<IPridanexTimeZoneEntity, TimeZone>()
                .ConstructUsing((ResolutionContext c) => new TimeZone { })
                .ForMember(d => d.TimeZoneID, o => o.MapFrom(src => src.ID))

                .AfterMap((c, s) =>
                {
                    // With no heater config, HeaterConfigID keeps whatever value the new TimeZone
                    // holds.
                    if (c.HeaterConfig != null) s.HeaterConfigID = c.HeaterConfig.ID;
                });
            // HeaterConfig is mapped by name through the HeaterConfig map, which gives each time
            // zone its own config instance. ProfileMapping depends on this when it shares one
            // instance.
            Mapper.CreateMap<TimeZone, IPridanexTimeZoneEntity>()
                .ConstructUsing(c => new PridanexTimeZoneEntity(c.TimeZoneID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.TimeZoneID))

                .AfterMap((c, s) =>
                {
                    s.HasChanged = false;
                });
        }

        private static void UserMapping()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating UserMapping");
            }

            // Roles and Archives are navigation collections, so they are ignored and never written
            // from the interface.
            Mapper.CreateMap<IPridanexUserEntity, User>()
                .ConstructUsing((ResolutionContext c) => new User { })
                .ForMember(d => d.Roles, o => o.Ignore())
                .ForMember(d => d.Archives, o => o.Ignore())
                .ForMember(d => d.UserID, o => o.MapFrom(src => src.ID));
            Mapper.CreateMap<User, IPridanexUserEntity>()
                .ForMember(d => d.Roles, o => o.Ignore())
                .ConstructUsing(c => new PridanexUserEntity(c.UserID))
                .ForMember(d => d.UserSettings, o => o.Ignore())
                .ForMember(d => d.Profiles, o => o.Ignore())
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.UserID))

                .AfterMap((c, s) =>
                {
                    // Roles are reduced to IDs, while profiles and settings become full entities
                    // through their own maps. Each profile, in turn, maps its documents and time
                    // zones.
                    s.Roles = c.Roles.ToList().ConvertAll(r => r.RoleID);
                    s.Profiles = c.Profiles.ToList().ConvertAll(ConvertProfilesToInterfaces);
                    s.UserSettings = c.UserSettings.ToList().ConvertAll(ConvertUserSettingsToInterfaces);

                    // The children's flags are cleared again at this level, after all three lists
                    // are assigned.
                    s.Profiles.ForEach(p => p.HasChanged = false);
                    s.UserSettings.ForEach(us => us.HasChanged = false);
                    s.HasChanged = false;
                });
        }

        private static void UserSettingsMapping()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating UserSettingsMapping");
            }

            // The settings key column is named SettingsID, not UserSettingID.
            Mapper.CreateMap<IPridanexUserSettingsEntity, UserSetting>()
                .ConstructUsing((ResolutionContext c) => new UserSetting { })
                .ForMember(d => d.SettingsID, o => o.MapFrom(src => src.ID));
            Mapper.CreateMap<UserSetting, IPridanexUserSettingsEntity>()
                .ConstructUsing(c => new PridanexUserSettingsEntity(c.SettingsID))
                .ForMember(d => d.HasChanged, o => o.Ignore())
                .ForMember(d => d.ID, o => o.MapFrom(src => src.SettingsID))
                .AfterMap((c, s) =>
                {
                    s.HasChanged = false;
                });
        }
    }
}
