using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.StateMachine;
using EvdeNo.HRSoftControl;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.HRSoftControl.Events;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.HRSoftControl.StateMachine;
using EvdeNo.MotionControl;
using EvdeNo.SelreVan;
using SqlServerStandIn;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free port of 127.0.0.1 in its own AppDomain, a fresh database
    /// set up as the HR600 program does it, then the three managers the program takes from the
    /// ManagerFactory initialised as its data wrapper does (user, configuration, profile).
    /// </summary>
    public sealed class HRSoftControlFixture : IDisposable
    {
        public readonly AppDomain SqlDomain;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "hrsoftcontrol-" + Guid.NewGuid().ToString("N"));
        public readonly bool Initialized;

        public HRSoftControlFixture()
        {
            SqlDomain = AppDomain.CreateDomain("HRSoftControlSql", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            SqlDomain.SetData("folder", Folder);
            SqlDomain.DoCallBack(HRSoftControlSqlServer.Start);
            var server = "127.0.0.1," + SqlDomain.GetData("port");
            SqlDataManager.CreateNewSqlDatabase(SqlDataManager.CreateConnectionString(server, "master", "sa", "pw", false), Folder, "PridanexHrData");
            SqlDataManager.SaveConnectionString(SqlDataManager.CreateConnectionString(server, "PridanexHrData", "sa", "pw", false));
            SqlDataManager.Instance.Init();

            var factory = ManagerFactory.Instance;
            Initialized = factory.UserManager.Init() && factory.ConfigurationManager.Init() && factory.ProfileManager.Init();
        }

        public void Dispose()
        {
            SqlDomain.DoCallBack(HRSoftControlSqlServer.Stop);
            AppDomain.Unload(SqlDomain);
            Directory.Delete(Folder, true);
        }
    }

    public static class HRSoftControlSqlServer
    {
        private static TdsServer _server;

        public static void Start()
        {
            _server = TdsServer.Start(0, (string)AppDomain.CurrentDomain.GetData("folder"), false);
            AppDomain.CurrentDomain.SetData("port", _server.Port);
        }

        public static void Stop()
        {
            _server.Stop();
        }
    }

    /// <summary>
    /// The managers are process-wide singletons over one database, and the solder manager listens
    /// to the system-board info commands that other tests raise, so these tests run on their own.
    /// </summary>
    [CollectionDefinition("HRSoftControl", DisableParallelization = true)]
    public class HRSoftControlCollection : ICollectionFixture<HRSoftControlFixture>
    {
    }

    [Collection("HRSoftControl")]
    public class HRSoftControlTests
    {
        private readonly IManagerFactory _factory = ManagerFactory.Instance;

        public HRSoftControlTests(HRSoftControlFixture fixture)
        {
            Assert.True(fixture.Initialized);
        }

        private static List<Enum> Collect(Action<EventHandler<PridanexErrorEventArgs>> subscribe)
        {
            var errors = new List<Enum>();
            subscribe((s, e) => { lock (errors) errors.Add(e.ErrorDefinition.Error); });
            return errors;
        }

        private IPridanexUser NewUser(string name, PridanexUserGroupType group)
        {
            var user = _factory.UserManager.GetNewUser();
            user.Name = name;
            user.Password = "pw";
            user.UserGroup = group;
            return user;
        }

        /// <summary>A new profile with its four heater configurations and placer data, as the data layer stores one.</summary>
        internal static IPridanexProfile NewProfile(string name, string board, string component)
        {
            var profile = ManagerFactory.Instance.ProfileManager.GetNewProfile();
            profile.Name = name;
            profile.BoardName = board;
            profile.Component = component;
            profile.TempInit = 120;
            profile.Temp1 = 150;
            var heaters = Enumerable.Range(0, 4).Select(zone =>
            {
                var heater = ManagerFactory.Instance.ProfileManager.GetNewHeaterConfig();
                heater.Zone = zone;
                heater.Profile = profile;
                return heater;
            }).ToArray();
            profile.HeatertConfig1 = heaters[0];
            profile.HeatertConfig2 = heaters[1];
            profile.HeatertConfig3 = heaters[2];
            profile.HeatertConfig4 = heaters[3];
            profile.PlacerData = ManagerFactory.Instance.ProfileManager.GetNewPlacerData();
            profile.PlacerData.Profile = profile;
            return profile;
        }

        // ---- jobs ----

        [Fact]
        public void Users_DefaultAdminIsSavedWithItsTreeRoot_LogsInAndOut()
        {
            Assert.Same(SqlDataManager.Instance, _factory.DataManager);
            var users = _factory.UserManager;
            Assert.True(users.SaveUser(users.DefaultAdminUser));

            var admin = users.GetUserByName("Admin");
            Assert.Equal(PridanexUserGroupType.AdminUser, admin.UserGroup);
            Assert.Equal(PridanexProfileTreeNodeType.UserNameNode, admin.ProfilTree.NodeType);
            var count = admin.LogginCount;

            Assert.True(users.TryToLoginUser("Admin", "Admin"));
            var loggedIn = users.GetUserByName("Admin");
            Assert.True(loggedIn.LoggedIn);
            Assert.Equal(count + 1, loggedIn.LogginCount);
            Assert.True(users.CheckPermissionForUser(loggedIn, UserPermissionType.AdminUser));

            Assert.True(users.TryToLogoutUser(loggedIn));
            Assert.False(users.GetUserByName("Admin").LoggedIn);
        }

        [Fact]
        public void Configuration_SettingsAndCalibrationAreSavedAndReadBack()
        {
            var configuration = _factory.ConfigurationManager;
            Assert.True(configuration.IsDataManagerReady);
            var settings = configuration.GetNewSettings();
            settings.Code = "HRC";
            settings.Value01 = "de";
            Assert.True(configuration.Save(settings));
            var loaded = configuration.GetSettingByCode(" HRC ");
            loaded.Value01 = "en";
            Assert.True(configuration.Save(loaded));
            Assert.Equal("en", configuration.GetSettingByCode("HRC").Value01);

            var calibration = configuration.GetNewCalibration();
            calibration.UserName = "hrc";
            calibration.TimeStamp = DateTime.Now;
            calibration.GainTe1 = 1.25;
            Assert.True(configuration.Save(calibration));
            Assert.Equal(1.25, configuration.LastCalibration.GainTe1);
        }

        [Fact]
        public void Profiles_SavedFoundByBoardAndComponentAndHungIntoTheUsersTree()
        {
            var profiles = _factory.ProfileManager;
            var profile = NewProfile("hrc-profile", "HRC-Board", "U7");
            Assert.True(profiles.Save(profile));
            Assert.Equal(profile.Guid, profiles.GetProfilesByBoardAndComponent("HRC-Board", "U7").Single().Guid);
            Assert.Equal(150, profiles.GetProfileByGuid(profile.Guid).Temp1);

            var owner = NewUser("hrc-tree-owner", PridanexUserGroupType.PowerUser);
            Assert.True(_factory.UserManager.SaveUser(owner));
            var folder = profiles.AddContainerToTreeNode("Folder HRC", owner.ProfilTree);
            Assert.True(profiles.AddProfileToTreeNode(profile, folder));
            Assert.True(profiles.Save(owner.ProfilTree));

            var tree = _factory.UserManager.GetUserByName("hrc-tree-owner").ProfilTree;
            var savedFolder = tree.ChildNodes.Single();
            Assert.Equal(PridanexProfileTreeNodeType.ContainerNode, savedFolder.NodeType);
            Assert.Equal("Folder HRC", savedFolder.Data);
            Assert.Equal(profile.Guid, ((IPridanexProfile)savedFolder.ChildNodes.Single().Data).Guid);

            Assert.True(profiles.Delete(profile));
            Assert.Empty(profiles.GetProfilesByBoardAndComponent("HRC-Board", "U7"));
        }

        [Fact]
        public void Profiles_CsvDocumentIsStoredWithItsFileName()
        {
            var path = Path.Combine(Path.GetTempPath(), "hrc-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(path, "t;temp\n0;25\n");
            try
            {
                var document = _factory.ProfileManager.CreateNewPridanexDocument("curve", path, true);

                Assert.Equal(Path.GetFileName(path), document.DocName);
                Assert.Equal(PridanexDocumentType.Csv, document.DocType);
                var saved = _factory.ProfileManager.AllDocuments.Single(d => d.Guid == document.Guid);
                Assert.Equal("t;temp\n0;25\n", new StreamReader(saved.Document).ReadToEnd());
                Assert.True(_factory.ProfileManager.Delete(saved));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Workflow_LoginThroughThePresentationManagerSetsTheActualUser()
        {
            var workflow = PresentationManager.Instance.WorkflowManager;
            var user = NewUser("hrc-login", PridanexUserGroupType.StandardUser);
            Assert.True(_factory.UserManager.SaveUser(user));
            var changes = 0;
            EventHandler<PridanexUserChangedEventArgs> onChanged = (s, e) => changes++;
            workflow.ActualUserChanged += onChanged;
            try
            {
                Assert.True(workflow.LoginUser("hrc-login", "pw"));
                Assert.Equal("hrc-login", workflow.ActualUser.Name);
                Assert.Equal("hrc-login", workflow.LastLoggedInUserName);

                Assert.True(workflow.LogoutActualUser());
                Assert.Null(workflow.ActualUser);
                Assert.Equal(2, changes);
            }
            finally
            {
                workflow.ActualUserChanged -= onChanged;
            }
        }

        [Fact]
        public void Workflow_ActualProfileIsEditedAsACopy()
        {
            var workflow = PresentationManager.Instance.WorkflowManager;
            var profile = NewProfile("hrc-actual", "B", "C");

            workflow.SetActualProfile(profile);
            workflow.ProfileContainer.Profile.Name = "changed";

            Assert.Equal("hrc-actual", profile.Name);
            Assert.Equal(120, workflow.ProfileContainer.Profile.TempInit);
        }

        [Fact]
        public void Presentation_InitChainsTheManagersOnTheSimulatedSystemBoard()
        {
            var presentation = PresentationManager.Instance;
            var messages = new List<InfoMessageEventArgs>();
            EventHandler<InfoMessageEventArgs> onInfo = (s, e) => messages.Add(e);
            presentation.InfoMessageReached += onInfo;
            try
            {
                Assert.True(presentation.Init());
            }
            finally
            {
                presentation.InfoMessageReached -= onInfo;
            }

            Assert.True(presentation.ComponentManager.SimulationModeSystemBoard);
            Assert.True(presentation.SolderManager.Initialized);
            Assert.StartsWith("Simulation-SystemBoardControl", presentation.VersionNumberOfSystemBoardFirmware);
            Assert.Equal(InfoMessageType.PresentationManagerInitDone, messages.Last().MessageType);
            Assert.Equal("PresentationManagerInitDone", messages.Last().Message);
        }

        [Fact]
        public void Desolder_StateMachineFromTheResource_PreparesOnTheBoardAndAbortsWhenTheMotorsFail()
        {
            var presentation = PresentationManager.Instance;
            Assert.True(presentation.Init());
            var motion = (MotionController)MotionController.Instance;
            motion.Connection = null;
            motion.Protocol = null;
            var solder = (SolderManager)presentation.SolderManager;
            var machine = solder.DesolderStateMachine;
            Assert.Equal(DesolderStateType.Undefined, machine.ActualWorkflowState.Name);
            var errors = Collect(h => solder.ErrorOccurred += h);
            var refused = 0;
            machine.ErrorOccurred += (s, e) => { if (WorkflowStateMachineErrorType.ActionNotAllowed.Equals(e.ErrorDefinition.Error)) Interlocked.Increment(ref refused); };
            var messages = new List<InfoMessageType>();
            solder.InfoMessageReached += (s, e) => { lock (messages) messages.Add(e.MessageType); };

            Assert.False(solder.PrepareForSolderProcess(null, true));
            Assert.True(solder.PrepareForSolderProcess(NewProfile("hrc-desolder", "B", "C"), true));

            // The pipette park move and the heating head move both fail (no motion transport) on
            // their own threads: the first abort is taken; the one DesolderAbort itself confirms
            // and, unless both came at once, the other move's abort are refused.
            Assert.True(SpinWait.SpinUntil(() => refused >= 1, 5000));
            SpinWait.SpinUntil(() => refused >= 2, 1000);
            Assert.Equal(DesolderStateType.DesolderAbort, machine.ActualWorkflowState.Name);
            lock (errors)
                Assert.Equal(new Enum[] { SolderManagerErrorType.MissingProfile, SolderManagerErrorType.MotionControlFailed, SolderManagerErrorType.MotionControlFailed }, errors);
            lock (messages)
            {
                Assert.Contains(InfoMessageType.SolderManagerStorageTableInPositionChecked, messages);
                Assert.Contains(InfoMessageType.SolderManagerVisionBoxInStandByPositionChecked, messages);
            }

            var before = refused;
            Assert.True(solder.StopSolder());
            Assert.Equal(DesolderStateType.Ready, machine.ActualWorkflowState.Name);
            Assert.False(solder.IsSolderingActive);
            // The heating head is sent up after the stop and fails too; Ready refuses the abort.
            Assert.True(SpinWait.SpinUntil(() => refused > before, 5000));
            Assert.Equal(DesolderStateType.Ready, machine.ActualWorkflowState.Name);
        }

        [Fact]
        public void Rework_StateMachineLoadedFromXml_ActionsFollowTheirConditions()
        {
            const string xml = "<?xml version='1.0'?><!DOCTYPE StateMachineDefinitions ["
                + "<!ELEMENT StateMachineDefinitions (StateMachine)><!ELEMENT StateMachine (State*)>"
                + "<!ELEMENT State (Action*)><!ATTLIST State name CDATA #REQUIRED>"
                + "<!ELEMENT Action (Condition*)><!ATTLIST Action name CDATA #REQUIRED nextState CDATA #REQUIRED>"
                + "<!ELEMENT Condition EMPTY><!ATTLIST Condition name CDATA #REQUIRED>]>"
                + "<StateMachineDefinitions><StateMachine>"
                + "<State name='Undefined'><Action name='StartReworkProzess' nextState='SelectProfile'/></State>"
                + "<State name='SelectProfile'><Action name='StartDesolder' nextState='DesolderElement'><Condition name='ProfileSelected'/></Action></State>"
                + "<State name='DesolderElement'/>"
                + "</StateMachine></StateMachineDefinitions>";
            var workflow = (WorkflowManager)PresentationManager.Instance.WorkflowManager;
            var machine = workflow.ReworkStateMachine;
            Assert.True(machine.LoadWorkflowStatesFromResourceStream(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
            var profileSelected = false;
            ReworkCondition.GetWorkflowCondition(ReworkConditionType.ProfileSelected).CheckCondition += (s, e) => e.IsTrue = profileSelected;
            Assert.Equal(ReworkStateType.Undefined, workflow.ActualReworkState.Name);
            var states = new List<Enum>();
            var listChanges = 0;
            workflow.ActualReworkStateChanged += (s, e) => states.Add(e.ToState.Name);
            workflow.ReworkActionListChanged += (s, e) => listChanges++;

            Assert.True(workflow.ConfirmReworkAction(ReworkActionType.StartReworkProzess));
            Assert.False(workflow.IsActionAllowed(ReworkActionType.StartDesolder));
            Assert.False(workflow.ConfirmReworkAction(ReworkActionType.StartDesolder));

            profileSelected = true;
            ReworkCondition.GetWorkflowCondition(ReworkConditionType.ProfileSelected).RecheckCondition();
            Assert.True(workflow.IsActionAllowed(ReworkActionType.StartDesolder));
            Assert.True(workflow.ConfirmReworkAction(ReworkActionType.StartDesolder));

            Assert.Equal(new Enum[] { ReworkStateType.SelectProfile, ReworkStateType.DesolderElement }, states);
            Assert.Equal(ReworkStateType.SelectProfile, workflow.PreviousReworkState.Name);
            Assert.Equal(3, listChanges);
        }

        // ---- rules, branches and error paths ----

        [Fact]
        public void Users_LoginFailsForUnknownUserWrongPasswordAndBlockedUser()
        {
            var users = _factory.UserManager;
            var blocked = NewUser("hrc-blocked", PridanexUserGroupType.PowerUser);
            blocked.Blocked = true;
            Assert.True(users.SaveUser(blocked));
            var errors = Collect(h => users.ErrorOccurred += h);

            Assert.False(users.TryToLoginUser("hrc-nobody", "pw"));
            Assert.False(users.TryToLoginUser("hrc-blocked", "wrong"));
            Assert.False(users.TryToLoginUser("hrc-blocked", "pw"));
            Assert.False(users.TryToLoginUser(" ", "pw"));

            Assert.Equal(new Enum[]
            {
                UserManagerErrorType.UserNotFound,
                UserManagerErrorType.UserWasNullOrPasswordIncorrect,
                UserManagerErrorType.UserIsBlockedOrDeleted,
                UserManagerErrorType.NameIsMandatoryField, UserManagerErrorType.UserNotFound
            }, errors);
        }

        [Fact]
        public void Users_DuplicateOrInvalidUsersAreNotSaved()
        {
            var users = _factory.UserManager;
            Assert.True(users.SaveUser(NewUser("hrc-twice", PridanexUserGroupType.PowerUser)));
            var errors = Collect(h => users.ErrorOccurred += h);

            Assert.False(users.SaveUser(NewUser("hrc-twice", PridanexUserGroupType.StandardUser)));
            Assert.False(users.SaveUser(NewUser("hrc-nogroup", PridanexUserGroupType.Undefined)));

            Assert.Equal(new Enum[]
            {
                UserManagerErrorType.UserDublicateFound, UserManagerErrorType.UserDataNotValid,
                UserManagerErrorType.UserHasOneOrMoreInvalidFields, UserManagerErrorType.UserDataNotValid
            }, errors);
            Assert.Null(users.GetUserByName("hrc-nogroup"));
        }

        [Fact]
        public void Users_PermissionsFollowTheGroup()
        {
            var users = _factory.UserManager;
            Assert.False(users.CheckPermissionForUser(NewUser("s", PridanexUserGroupType.StandardUser), UserPermissionType.EditProfil));
            Assert.True(users.CheckPermissionForUser(NewUser("p", PridanexUserGroupType.PowerUser), UserPermissionType.EditProfil));
            Assert.False(users.CheckPermissionForUser(NewUser("p", PridanexUserGroupType.PowerUser), UserPermissionType.AdminUser));
            Assert.True(users.CheckPermissionForUser(NewUser("i", PridanexUserGroupType.InspectorUser), UserPermissionType.SetSernumber));
            Assert.False(users.CheckPermissionForUser(NewUser("i", PridanexUserGroupType.InspectorUser), UserPermissionType.ServiceMode));
            Assert.True(users.CheckPermissionForUser(NewUser("t", PridanexUserGroupType.TreeUser), UserPermissionType.DatabaseAdmin));
            Assert.False(users.CheckPermissionForUser(null, UserPermissionType.EditProfil));
            Assert.Equal(new[] { PridanexUserGroupType.AdminUser, PridanexUserGroupType.PowerUser, PridanexUserGroupType.StandardUser },
                users.AllAllowedPridanexUserGroups.ToArray());
        }

        [Fact]
        public void Users_InspectorGetsNoTreeAndIsNeitherEditableNorLastLoggedIn()
        {
            var users = _factory.UserManager;
            Assert.True(users.SaveUser(NewUser("hrc-before-inspector", PridanexUserGroupType.PowerUser)));
            Assert.True(users.SaveUser(NewUser("hrc-inspector", PridanexUserGroupType.InspectorUser)));
            Assert.True(users.TryToLoginUser("hrc-before-inspector", "pw"));
            Assert.True(users.TryToLoginUser("hrc-inspector", "pw"));

            Assert.Null(users.GetUserByName("hrc-inspector").ProfilTree);
            Assert.DoesNotContain(users.AllEditablePridanexUsers, u => u.Name == "hrc-inspector");
            Assert.Equal("hrc-before-inspector", users.LastLoggedInUser.Name);
        }

        [Fact]
        public void Configuration_MissingCodeInvalidAndDuplicateSettingsAreRejected()
        {
            var configuration = _factory.ConfigurationManager;
            var first = configuration.GetNewSettings();
            first.Code = "HRD";
            first.Value01 = "1";
            Assert.True(configuration.Save(first));
            var errors = Collect(h => configuration.ErrorOccurred += h);

            Assert.Null(configuration.GetSettingByCode(""));
            var duplicate = configuration.GetNewSettings();
            duplicate.Code = "HRD";
            duplicate.Value01 = "2";
            Assert.False(configuration.Save(duplicate));
            Assert.False(configuration.Save(configuration.GetNewSettings()));
            Assert.False(configuration.Save(configuration.GetNewCalibration()));

            Assert.Equal(new Enum[]
            {
                ConfigurationManagerErrorType.CodeIsMandatoryField,
                ConfigurationManagerErrorType.SettingsDublicateFound, ConfigurationManagerErrorType.SettingsDataNotValid,
                ConfigurationManagerErrorType.SettingsHasOneOrMoreInvalidFields, ConfigurationManagerErrorType.SettingsDataNotValid,
                ConfigurationManagerErrorType.CalibrationHasOneOrMoreInvalidFields, ConfigurationManagerErrorType.CalibrationDataNotValid
            }, errors);
            Assert.Equal("1", configuration.GetSettingByCode("HRD").Value01);
        }

        [Fact]
        public void Profiles_InvalidDataAndBlankNamesAreRejected()
        {
            var profiles = _factory.ProfileManager;
            var errors = Collect(h => profiles.ErrorOccurred += h);

            Assert.False(profiles.Save(NewProfile(" ", "B", "C")));
            Assert.Null(profiles.AddContainerToTreeNode(" ", profiles.GetProfileTemplateTreeNode("Vorlagen")));
            Assert.False(profiles.AddProfileToTreeNode(null, profiles.GetProfileTemplateTreeNode("Vorlagen")));
            Assert.Null(profiles.CreateNewPridanexDocument("none", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv"), true));

            Assert.Equal(new Enum[]
            {
                ProfileManagerErrorType.ProfileHasOneOrMoreInvalidFields, ProfileManagerErrorType.ProfileDataNotValid,
                ProfileManagerErrorType.OneOrMoreParameterWasNull, ProfileManagerErrorType.OneOrMoreParameterWasNull
            }, errors);
        }

        [Fact]
        public void Profiles_AdministratorsSeeEveryFilledTreeOthersOnlyTheirOwn()
        {
            var profiles = _factory.ProfileManager;
            var filled = NewUser("hrc-filled", PridanexUserGroupType.PowerUser);
            Assert.True(_factory.UserManager.SaveUser(filled));
            profiles.AddContainerToTreeNode("F", filled.ProfilTree);
            var empty = NewUser("hrc-empty", PridanexUserGroupType.PowerUser);
            Assert.True(_factory.UserManager.SaveUser(empty));
            var all = new List<IPridanexUser> { filled, empty };

            Assert.Same(empty.ProfilTree, profiles.GetProfileTreeNodes(empty, all).Single());
            Assert.Same(filled.ProfilTree, profiles.GetProfileTreeNodes(NewUser("a", PridanexUserGroupType.AdminUser), all).Single());
            Assert.Empty(profiles.GetProfileTreeNodes(null, all));
        }

        [Fact]
        public void Presentation_TextsFallBackToTheEnumNames()
        {
            var positions = PresentationManager.ListOfHeaterHeadPositionTypes;
            Assert.Equal(Enum.GetValues(typeof(PridanexHeaterHeadPositionType)).Length, positions.Count);
            Assert.Equal("ParkPosition", positions.Single(p => PridanexHeaterHeadPositionType.ParkPosition.Equals(p.Key)).Value);
            Assert.Equal("P1(B2-U3)", PresentationManager.GetProfileTreeNodeText(NewProfile("P1", "B2", "U3")));
        }
    }
}
