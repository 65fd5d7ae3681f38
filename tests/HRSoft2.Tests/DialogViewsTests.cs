using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.CrashReport;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The dialogs' and the profile panels' views: 012's windows and 009's profile screen show these
    /// view models through implicit DataTemplates, which WPF finds only in a merged dictionary. Mono
    /// has no WPF, so the dictionaries are read as XML: those of 046's App.xaml and those the profile
    /// module hands its resource service.
    /// </summary>
    public class DialogViewsTests
    {
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        static DialogViewsTests()
        {
            ScreenStandIns.EnsureWpf();
        }

        private class Resources : IResourceService
        {
            public readonly List<Uri> Added = new List<Uri>();
            public void AddResourceDictionary(Uri resourceUri) => Added.Add(resourceUri);
        }

        [Fact]
        public void EachDialogViewModel_HasADataTemplate_InADictionaryTheProgramMerges()
        {
            // WPF registers the pack: scheme of the dictionaries' URIs
            if (!UriParser.IsKnownScheme("pack")) UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));

            var sources = XDocument.Load(Path.Combine(root, "046_PridanexHRSoftHRSoft2", "src", "App.xaml"))
                .Descendants(Presentation + "ResourceDictionary").Select(d => (string)d.Attribute("Source")).Where(s => s != null).ToList();
            var resources = new Resources();
            var container = new ScreenStandIns.RecordingContainer();
            container.RegisterInstance(typeof(IResourceService), null, resources, null);
            new ProfileManagementModule(container, new ScreenStandIns.NavigationRecorder()).Initialize();
            sources.AddRange(resources.Added.Select(uri => uri.OriginalString));

            var templated = new HashSet<string>();
            foreach (var source in sources)
            {
                // pack://application:,,,/<assembly>;component/<path>: the part folder holding <assembly>.csproj has it under src/
                var pack = Regex.Match(source, ",,,/([^;]+);component/(.+)$");
                var part = Directory.GetDirectories(root).Single(d => File.Exists(Path.Combine(d, pack.Groups[1].Value + ".csproj")));
                var dictionary = XDocument.Load(Path.Combine(part, "src", pack.Groups[2].Value));
                foreach (var dataType in dictionary.Descendants(Presentation + "DataTemplate").Select(t => (string)t.Attribute("DataType")).Where(t => t != null))
                {
                    templated.Add(Regex.Match(dataType, @"\{x:Type \w+:(\w+)\}").Groups[1].Value);
                }
            }

            // By name: Mono cannot load the profile panels' types (WPF colours).
            var shown = new[]
            {
                nameof(ConfirmationViewModel), nameof(ShowProfileTemplatesViewModel), nameof(AssignUsers2ProfileViewModel),
                nameof(FeedbackViewModel), nameof(ReportProblemViewModel), nameof(SuggestionViewModel), nameof(UserFeedbackUploadViewModel),
                nameof(DatabaseConnectionDataViewModel), nameof(FirmwareUpdateProcessActionViewModel),
                nameof(TemperatureProfileViewModel), nameof(HeaterConfigurationViewModel)
            };
            Assert.Empty(shown.Where(name => !templated.Contains(name)));
        }
    }
}
