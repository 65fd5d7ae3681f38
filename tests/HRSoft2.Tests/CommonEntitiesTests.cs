using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Entities;
using Xunit;

namespace HRSoft2.Tests
{
    // PridanexProfileEntity and PridanexDocumentEntity hold WPF BitmapSource fields (PresentationCore),
    // so they, and the user clone that knows the profile type, do not load under Mono.
    public class CommonEntitiesTests
    {
        private static List<string> Errors(INotifyDataErrorInfo entity, string name)
        {
            return entity.GetErrors(name)?.Cast<string>().ToList() ?? new List<string>();
        }

        [Fact]
        public void SetProperty_NotifiesAndMarksChanged_OnlyOnRealChange()
        {
            var config = new PridanexHeaterConfigEntity();
            var names = new List<string>();
            config.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            config.Fan = 40;
            config.Fan = 40;

            Assert.Equal(new[] { "Fan" }, names);
            Assert.True(config.HasChanged);
        }

        [Fact]
        public void Validation_RecordsRequiredFieldErrors_AndClearsThemWhenFilled()
        {
            var user = new PridanexUserEntity(Guid.NewGuid());
            var changed = new List<string>();
            user.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.True(user.HasErrors);
            Assert.False(user.IsValid());
            Assert.Equal(new[] { "Username must not be empty" }, Errors(user, "UserName"));

            user.UserName = "admin";
            user.Password = "pw";
            user.FirstName = "A";
            user.LastName = "B";

            Assert.Equal(new[] { "UserName", "Password", "FirstName", "LastName" }, changed);
            Assert.Empty(Errors(user, "UserName"));
            Assert.False(user.HasErrors);
            Assert.True(user.IsValid());
        }

        [Fact]
        public void IsValid_FailsForEmptyId()
        {
            var container = new PridanexContainerEntity { ContainerValue = "x" };
            Assert.True(container.IsValid());

            container.ID = Guid.Empty;
            Assert.False(container.IsValid());
        }

        [Fact]
        public void Clone_IsDeepCopyThatComparesEqual_UntilChanged()
        {
            var zone = new PridanexTimeZoneEntity(Guid.NewGuid()) { Temperature = 150, TimeValue = 20 };
            zone.HeaterConfig = new PridanexHeaterConfigEntity(Guid.NewGuid()) { Fan = 30 };

            var copy = (PridanexTimeZoneEntity)zone.Clone();

            Assert.NotSame(zone.HeaterConfig, copy.HeaterConfig);
            Assert.True(copy.IsEqual(zone));
            Assert.Null(copy.GetErrors("HeaterConfig"));

            copy.HeaterConfig.Fan = 31;
            Assert.False(copy.IsEqual(zone));
        }

        [Fact]
        public void Clone_ImageProcessingParameters_RoundTrips()
        {
            var parameters = new CalnoMexParametersEntity(Guid.NewGuid()) { SplitOpticLeft = 12, ThresholdRedUpperBoundary = 200 };

            var copy = parameters.Clone() as CalnoMexParametersEntity;

            Assert.NotNull(copy);
            Assert.True(copy.IsEqual(parameters));
        }

        [Fact]
        public void IsEqual_OtherTypeOrNull_IsFalse()
        {
            var id = Guid.NewGuid();
            var role = new PridanexRoleEntity(id) { RoleName = "r" };

            Assert.False(role.IsEqual(null));
            Assert.False(role.IsEqual(new PridanexPermissionEntity(id)));
        }

        [Fact]
        public void TimeZone_HeaterConfigRegistersZoneId_Once()
        {
            var zone = new PridanexTimeZoneEntity(Guid.NewGuid());
            var config = new PridanexHeaterConfigEntity();

            zone.HeaterConfig = config;
            Assert.True(config.InsertTimeZone(zone.ID));
            Assert.False(config.InsertTimeZone(Guid.Empty));
            Assert.Equal(new[] { zone.ID }, config.TimeZones);

            // A saved config marks the removal as a change, so the repository saves it.
            config.HasChanged = false;
            config.RemoveTimeZone(zone.ID);
            Assert.Empty(config.TimeZones);
            Assert.True(config.HasChanged);
        }

        [Fact]
        public void Role_LinksAndUnlinksPermissions()
        {
            var role = new PridanexRoleEntity(Guid.NewGuid()) { RoleName = "Operator" };
            var permission = new PridanexPermissionEntity(Guid.NewGuid()) { PermissionName = "Rework" };

            Assert.True(role.InsertPermission(permission));
            Assert.True(role.InsertPermission(permission));
            Assert.Single(role.Permissions);
            Assert.Equal(new[] { role.ID }, permission.Roles);

            role.RemovePermission(permission.ID);
            Assert.Empty(role.Permissions);
            Assert.Empty(permission.Roles);
            Assert.Throws<ArgumentNullException>(() => permission.InsertRole(Guid.Empty));
        }

        [Fact]
        public void User_RolesAndSettings()
        {
            var user = new PridanexUserEntity(Guid.NewGuid());
            var names = new List<string>();
            user.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            var role = Guid.NewGuid();

            Assert.False(user.InsertRole(Guid.Empty));
            Assert.True(user.InsertRole(role));
            Assert.True(user.InsertRole(role));
            Assert.Equal(new[] { "Roles" }, names);

            var settings = new PridanexUserSettingsEntity(Guid.NewGuid()) { Key = "Language", StringValue = "de" };
            Assert.False(settings.IsValid());
            user.InsertUserSettings(settings);
            user.InsertUserSettings(settings);
            Assert.Equal(user.ID, settings.UserID);
            Assert.Single(user.UserSettings);
            Assert.True(settings.IsValid());
        }

        [Fact]
        public void PlacerPosition_SlowDownHeightRange()
        {
            var position = new PridanexPlacerPositionEntity(Guid.NewGuid()) { PlacerSlowDownHeight = 2000 };
            Assert.True(position.IsValid());

            position.PlacerSlowDownHeight = 2001;
            Assert.Equal(new[] { "The drop height can not be less than zero!" }, Errors(position, "PlacerSlowDownHeight"));
            Assert.False(position.IsValid());

            position.PlacerSlowDownHeight = -1;
            Assert.False(position.IsValid());

            position.PlacerSlowDownHeight = 0;
            Assert.True(position.IsValid());
        }

        [Fact]
        public void GeneralData_NeedsKeyAndBinaryOrStringValue()
        {
            var data = new PridanexGeneralDataEntity();
            Assert.NotEmpty(Errors(data, "Key"));

            data.Key = "LastProfile";
            Assert.True(data.IsValid());

            data.BinaryValue = null;
            Assert.NotEmpty(Errors(data, "BinaryValue"));
            Assert.False(data.IsValid());

            data.StringValue = "42";
            Assert.Empty(Errors(data, "StringValue"));
        }

        [Fact]
        public void Archive_And_Calibration_RequiredValues()
        {
            var archive = new PridanexArchiveEntity(Guid.NewGuid());
            Assert.False(archive.IsValid());

            archive.SerializedProfile = "<profile/>";
            Assert.True(archive.IsValid());

            archive.SerializedProfile = " ";
            Assert.False(archive.IsValid());

            Assert.False(new PridanexCalibraitionEntity().IsValid());
        }

        [Fact]
        public void Reports_ToString_ListTheEnteredFields()
        {
            var feedback = new PridanexFeedbackEntity { Name = "Ann", EMailAddress = "a@b.c", Feedback = "good", Rating = 4 };
            var problem = new PridanexProblemEntity { ProblemTitle = "Crash", ProblemDescription = "on start" };
            var suggestion = new PridanexSuggestionEntity { Name = "Bob", SuggestionTitel = "Zoom" };

            Assert.Contains("Object Type:PridanexFeedbackEntity", feedback.ToString());
            Assert.Contains("E-Mail Address: a@b.c", feedback.ToString());
            Assert.Contains("Rating: 4", feedback.ToString());
            Assert.Contains("Problem: Crash", problem.ToString());
            Assert.Contains("Problem description: on start", problem.ToString());
            Assert.Contains("Name: Bob", suggestion.ToString());
            Assert.Contains("Suggestion: Zoom", suggestion.ToString());
        }
    }
}
