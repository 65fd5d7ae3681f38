using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.Administration.UI;
using Pridanex.HRSoft.Framework.Modules.Archive.UI;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI;
using Pridanex.HRSoft.Framework.Modules.Rework;
using Pridanex.HRSoft.Framework.Modules.UserManagement.UI;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.HR550.Modules.Administration;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// HRSoft2's texts: after the start (Bootstrapper and HR550 module, see HRSoft2StartFixture) and the screens'
    /// modules, the localization service holds a text for the keys the parts look up, so no screen shows a raw key:
    /// the modules' entry points, the firmware errors' "{Error}Message", the enum names of the choice lists and a few
    /// keys of each part.
    /// </summary>
    public class TextsTests : IClassFixture<HRSoft2StartFixture>
    {
        private readonly IUnityContainer _container;

        public TextsTests(HRSoft2StartFixture fixture)
        {
            _container = fixture.Start.Container;
        }

        [Fact]
        public void StartAndModules_RegisterATextForEachKeyThePartsLookUp()
        {
            var navigation = new ScreenStandIns.NavigationRecorder();
            new UserManagementModule(_container, navigation).Initialize();
            new ReworkModule(_container, navigation).Initialize();
            new ProfileManagementModule(_container, navigation).Initialize();
            new AdministrationHr550Module(_container).Initialize();
            new AdministrationModule(_container, navigation).Initialize();
            new ArchiveModule(_container, navigation).Initialize();

            var keys = new List<string>
            {
                "YesButton", "CancelButton", "OkButton", "TC1Label", "FeedbackReport_HeaderText",       // 012, by the Bootstrapper
                "DefaultLoadingMessage", "SystemStatusHeaderKey", "DatabaseInformationsKey",            // 020, by the Bootstrapper
                "FirmwareSystemBoardKey", "ConnectedKey", "NotReferencedKey", "SystemStatusHr550Key",   // 010, by the HR550 module
                "FatalErrorTitleKey", "SettingsFileIsNotvalid", "Yes", "Cancel",                        // 002, by its module
                "ErrorKey", "TeachInInfoTitle", "RetryButtonText", "ControlBoardKey",                   // 026
                "SelectAProfileTemplate", "Copy", "SaveChangesButtonKey",                               // 009
                "Save", "Discard", "Delete",                                                            // 038
                "PixelShiftWorkflowCancelled", "VisionboxslideoutHintText",                             // 047
                "DeviceOptionDisplayName", "UpdateFileNotFoundKey",                                     // 051
                "ManualModeToolbarItemKey", "LaserToolTipKey", "SolderStepName", "GradientErrorOccured" // 053
            };
            keys.AddRange(navigation.Entries.Select(e => e.DisplayName));
            keys.AddRange(Enum.GetNames(typeof(PridanexFwErrorNumber)).Select(n => n + "Message"));
            foreach (var choices in new[]
                     {
                         typeof(PridanexAdapterType), typeof(PridanexHeaterHeadPositionType), typeof(HeaterHeadType), typeof(ObjectLensType),
                         typeof(PipetteType), typeof(PridanexSensorType), typeof(PridanexGenderType), typeof(PridanexPlaceDipModeType),
                         typeof(PridanexPlacerModeType), typeof(PridanexSplitChannelType), typeof(SupplyType), typeof(PridanexReworkDeviceType)
                     })
                keys.AddRange(Enum.GetNames(choices));

            // A key without text comes back as it is; some texts equal their key ("TC1"), so ask the registered managers.
            var texts = (LocalizationService)_container.Resolve<ILocalizationService>();
            var managers = (List<ResourceManager>)typeof(LocalizationService).GetField("_resourceManagers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(texts);
            Assert.Equal(5, navigation.Entries.Count);
            Assert.Empty(keys.Where(k => managers.All(m => m.GetString(k) == null)));
            Assert.Equal("Firmware system board", texts.GetStringByKey("FirmwareSystemBoardKey"));
        }
    }
}
