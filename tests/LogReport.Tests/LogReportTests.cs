using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ConfigurationManagerModel;
using ConfigurationManagerModel.Classes;
using ConfigurationManagerModel.Interfaces;
using Ionic.Zip;
using LogReport.Models;
using Microsoft.Practices.Unity;
using Xunit;

namespace LogReport.Tests
{
    /// <summary>
    /// The program's folders are fixed Windows paths (C:\ProgramData\PRIDANEX GmbH\LogReport, C:\HRTemp\HRLogsTemp)
    /// and its path check wants a drive root, so every test runs in a fresh current folder where such paths
    /// resolve. With MONO_IOMAP=all (as CI runs) Mono maps backslashes when it opens a file but not in
    /// Directory/File.Exists, GetFiles or CreateDirectory: <see cref="WinDir"/> makes the folder as C:/a/b and
    /// lets the name "C:\a\b" link to it, so both views meet.
    /// </summary>
    public abstract class WindowsFoldersTest : IDisposable
    {
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "logreport-" + Guid.NewGuid().ToString("N"));

        protected WindowsFoldersTest()
        {
            Directory.CreateDirectory(Root);
            Environment.CurrentDirectory = Root;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            // Directory.Delete stumbles over the links under MONO_IOMAP.
            Process.Start("rm", "-rf " + Root).WaitForExit();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        protected static string WinDir(string path)
        {
            var real = Path.GetFullPath(path.Replace('\\', '/'));
            Directory.CreateDirectory(real);
            if (!Directory.Exists(path))
                Assert.Equal(0, symlink(real, path));
            return path;
        }

        protected static void WriteFile(string folder, string name, string text)
        {
            File.WriteAllText(Path.Combine(folder, name), text);
        }
    }

    /// <summary>The BootStrapper's start without its shell window (WPF does not run under Mono).</summary>
    internal class HeadlessBootStrapper : BootStrapper
    {
        public IUnityContainer Start()
        {
            ModuleCatalog = CreateModuleCatalog();
            ConfigureModuleCatalog();
            Container = CreateContainer();
            ConfigureContainer();
            InitializeModules();
            return Container;
        }
    }

    [Collection("LogReport folders")]
    public class ShellWindowViewModelTests : WindowsFoldersTest
    {
        private const string ConfigFolder = @"C:\ProgramData\PRIDANEX GmbH\LogReport";

        private static void WriteConfig(params DeviceConfig[] devices)
        {
            using (var writer = new StreamWriter(Path.Combine(WinDir(ConfigFolder), "DeviceConfigs.xml")))
                new XmlSerializer(typeof(DeviceConfigurations)).Serialize(writer, new DeviceConfigurations { DeviceConfigurationList = devices.ToList() });
        }

        private static DeviceConfig Device(string name, params string[] folders)
        {
            return new DeviceConfig { DeviceName = name, InfoDirList = folders.Select(f => new Diretory { Description = f + ":", DirInformation = f }).ToList() };
        }

        private static ShellWindowViewModel StartProgram()
        {
            return new HeadlessBootStrapper().Start().Resolve<ShellWindowViewModel>();
        }

        private static void Fill(NecessaryInformationModel info)
        {
            info.CompanyName = "ACME";
            info.FirmwareVersion = "1.2";
            info.SoftwarewareVersion = "3.4";
            info.SerialNumber = "SN42";
            info.Comments = "Laser drifts after warm-up";
        }

        private static string Read(ZipFile zip, string entry)
        {
            using (var reader = new StreamReader(zip[entry].OpenReader()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Ticks "All" for the selected device, fills the details and a picture and reads the zip the report writes.
        /// The report command first asks IsDirectoryWritsbleService, which reads the folder's Windows ACL: Mono
        /// throws PlatformNotSupportedException there, so the rest of the command (InitInformationManagers,
        /// which collects and zips) is run here directly.
        /// </summary>
        private ZipFile ReportAll(ShellWindowViewModel vm)
        {
            vm.SelectedDevice.IsAllChecked = true;
            Fill(vm.NecessaryInfo);
            vm.ZipFileDestinationLocation = Directory.CreateDirectory(Path.Combine(Root, "out")).FullName;
            WriteFile(Root, "photo.png", "png");
            vm.PictureLocation = Path.Combine(Root, "photo.png");

            typeof(ShellWindowViewModel).GetMethod("InitInformationManagers", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);

            return ZipFile.Read(vm.ZipFileDestinationLocation + "\\HRLogs" + vm.SelectedDevice.DeviceName + "--ACME.zip");
        }

        [Fact]
        public void Report_ZipsTheDeviceFilesPictureCommentsAndSystemInformation()
        {
            WriteFile(WinDir(@"C:\LR\Logs"), "a.log", "log line");
            WriteFile(WinDir(@"C:\LR\Params"), "p.ini", "speed=3");
            WriteFile(WinDir(@"C:\LR\Pos"), "r1.txt", "x=1");
            WinDir(@"C:\HRTemp\HRLogsTemp");
            WriteConfig(Device("HR1", @"C:\LR\Logs", @"C:\LR\Params", @"C:\LR\Pos"));
            var vm = StartProgram();

            using (var zip = ReportAll(vm))
            {
                Assert.Equal("Laser drifts after warm-up", Read(zip, "Comments.txt"));
                Assert.Equal("png", Read(zip, "photo.png"));
                Assert.Equal("log line", Read(zip, "LogFiles/a.log"));
                Assert.Equal("speed=3", Read(zip, "ParameterFiles/p.ini"));
                Assert.Equal("x=1", Read(zip, "PositioningResults/r1.txt"));
                Assert.StartsWith("Firmware version:  1.2\n", Read(zip, "SystemInformation/SystemInformation.txt"));
                Assert.Contains("Serial number:  SN42\n", Read(zip, "SystemInformation/SystemInformation.txt"));
            }
        }

        /// <summary>An HR550 without a positioning folder has its positioning box hidden, but "All" ticks it.</summary>
        [Fact]
        public void Report_DeviceWithoutPositioningFolder_AllZipsItsOtherFiles()
        {
            WriteFile(WinDir(@"C:\LR\Logs"), "a.log", "log line");
            WriteFile(WinDir(@"C:\LR\Params"), "p.ini", "speed=3");
            WinDir(@"C:\HRTemp\HRLogsTemp");
            WriteConfig(Device("HR600", @"C:\LR\Logs"), Device("HR550", @"C:\LR\Logs", @"C:\LR\Params"));
            var vm = StartProgram();
            vm.SelectedDevice = vm.AvailableDevices[1];

            using (var zip = ReportAll(vm))
            {
                Assert.Equal(new[] { "Comments.txt", "photo.png", "LogFiles/a.log", "ParameterFiles/p.ini", "SystemInformation/SystemInformation.txt" },
                    zip.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName));
            }
        }

        /// <summary>
        /// An HR600 whose configured positioning folder is absent (024's sample configuration on a machine without
        /// HRControl\PositioningResults): "All" ticks positioning results, and the zip is still written with the other files.
        /// </summary>
        [Fact]
        public void Report_PositioningFolderConfiguredButAbsent_AllZipsItsOtherFiles()
        {
            WriteFile(WinDir(@"C:\LR\Logs"), "a.log", "log line");
            WriteFile(WinDir(@"C:\LR\Params"), "p.ini", "speed=3");
            WinDir(@"C:\HRTemp\HRLogsTemp");
            WriteConfig(Device("HR600", @"C:\LR\Logs", @"C:\LR\Params", @"C:\LR\Pos"));
            var vm = StartProgram();

            using (var zip = ReportAll(vm))
            {
                Assert.Equal(new[] { "Comments.txt", "photo.png", "LogFiles/a.log", "ParameterFiles/p.ini", "SystemInformation/SystemInformation.txt" },
                    zip.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName));
            }
        }

        /// <summary>A save that fails, here for a missing destination, leaves no file names behind for the next one.</summary>
        [Fact]
        public void Report_AfterAFailedSave_ZipsEachFileOnce()
        {
            WriteFile(WinDir(@"C:\LR\Logs"), "a.log", "log line");
            WriteFile(WinDir(@"C:\LR\Params"), "p.ini", "speed=3");
            WinDir(@"C:\HRTemp\HRLogsTemp");
            WriteConfig(Device("HR600", @"C:\LR\Logs", @"C:\LR\Params"));
            var vm = StartProgram();
            vm.SelectedDevice.IsAllChecked = true;
            Fill(vm.NecessaryInfo);
            vm.ZipFileDestinationLocation = Path.Combine(Root, "missing");
            Assert.Throws<TargetInvocationException>(() =>
                typeof(ShellWindowViewModel).GetMethod("InitInformationManagers", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null));

            using (var zip = ReportAll(vm))
            {
                Assert.Single(zip.Entries, e => e.FileName == "LogFiles/a.log");
            }
        }

        [Fact]
        public void ReportCommand_CanExecuteOnlyWhenEveryDetailIsFilled()
        {
            WriteConfig(Device("HR1", @"C:\LR\Logs"));
            var vm = StartProgram();
            Fill(vm.NecessaryInfo);
            Assert.True(vm.SaveZipFileCommand.CanExecute(null));
            vm.NecessaryInfo.Comments = "";
            Assert.False(vm.SaveZipFileCommand.CanExecute(null));
            Assert.Equal("Comments are very important, you should not leave it empty...", vm.NecessaryInfo["Comments"]);
            Assert.Null(vm.NecessaryInfo["CompanyName"]);
            Assert.Throws<Exception>(() => vm.NecessaryInfo["Picture"]);
        }

        [Fact]
        public void Start_WithoutConfigFile_WritesTheSampleConfigAndLoadsItsDevices()
        {
            WinDir(ConfigFolder);

            var vm = StartProgram();

            Assert.Equal(ConfigFolder + Path.DirectorySeparatorChar + "DeviceConfigs.xml", vm.ConfigDir);
            Assert.Equal(new[] { "HR600", "HR550" }, vm.AvailableDevices.Select(d => d.DeviceName));
            Assert.Same(vm.AvailableDevices[0], vm.SelectedDevice);
            Assert.Equal(@"C:\ProgramData\PRIDANEX GmbH\HRControl\PositioningResults", vm.SelectedDevice.PositioningResultsLocation);
        }

        [Fact]
        public void Start_MapsConfiguredFoldersByPosition()
        {
            WriteConfig(Device("One", @"C:\L"), Device("Two", @"C:\L", @"C:\P"), new DeviceConfig { DeviceName = "None" });

            var devices = StartProgram().AvailableDevices;

            Assert.Equal(new[] { true, false, false }, new[] { devices[0].LogFilesVisibility, devices[0].ParameterFileVisibility, devices[0].PositionResultsVisibility });
            Assert.Equal(new[] { true, true, false }, new[] { devices[1].LogFilesVisibility, devices[1].ParameterFileVisibility, devices[1].PositionResultsVisibility });
            Assert.Equal(@"C:\P", devices[1].ParameterFilesLocation);
            Assert.Null(devices[1].PositioningResultsLocation);
            Assert.False(devices[2].LogFilesVisibility);
            Assert.Null(devices[2].LogFileLocation);
        }

        [Fact]
        public void DeviceChecks_AllTicksEveryCategory_UntickingOneUnticksAll()
        {
            var device = new DeviceInfoModel { IsAllChecked = true };
            Assert.True(device.IsCheckedLogData && device.IsCheckedParameterData && device.IsCheckedPositioningResults && device.IsCheckedSystemInformation);

            device.IsCheckedParameterData = false;
            Assert.False(device.IsAllChecked);
            Assert.True(device.IsCheckedLogData);
        }
    }

    [Collection("LogReport folders")]
    public class ConfigurationManagerModelTests : WindowsFoldersTest
    {
        [Fact]
        public void Module_RegistersTransientServicesForItsInterfaces()
        {
            var container = new HeadlessBootStrapper().Start();

            Assert.IsType<InformationLocationValidateService>(container.Resolve<IInformationLocationValidate>());
            Assert.IsType<LogDataManager>(container.Resolve<IInformationManager>());
            Assert.IsType<SystemInformationManager>(container.Resolve<ISystemInformationManager>());
            Assert.IsType<IsDirectoryWritsbleService>(container.Resolve<IIsDirectoryWritsbleService>());
            Assert.IsType<SqlServerErrorLogManager>(container.Resolve<ISqlServerErrorLogManager>());
            Assert.NotSame(container.Resolve<IDeviceManager>(), container.Resolve<IDeviceManager>());
        }

        [Fact]
        public void DeviceManager_ReadsBackTheConfigItWrites()
        {
            var manager = new DeviceManager();
            var file = Path.Combine(Root, "DeviceConfigs.xml");
            manager.WriteConfig2File(file);

            var devices = manager.GetDeviceConfigs(file);

            Assert.Equal(new[] { "HR600", "HR550" }, devices.Select(d => d.DeviceName));
            Assert.Equal(new[] { "Log Files:", "Parameter Files:", "Positioning Results:" }, devices[1].InfoDirList.Select(d => d.Description));
            Assert.Equal(@"C:\ProgramData\PRIDANEX GmbH\HRControl\Logs", devices[0].InfoDirList[0].DirInformation);
        }

        [Fact]
        public void DeviceManager_RejectsDtdAndMissingFile()
        {
            var manager = new DeviceManager();
            var file = Path.Combine(Root, "c.xml");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><!DOCTYPE DeviceConfigurations [<!ENTITY e \"x\">]><DeviceConfigurations />");
            Assert.IsType<XmlException>(Assert.Throws<InvalidOperationException>(() => manager.GetDeviceConfigs(file)).InnerException);

            Assert.Throws<FileNotFoundException>(() => manager.GetDeviceConfigs(Path.Combine(Root, "none.xml")));
        }

        [Fact]
        public void LogDataManager_ListsTopLevelFiles_MissingFolderThrows()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Root, "logs")).FullName;
            WriteFile(folder, "a.log", "1");
            WriteFile(Directory.CreateDirectory(Path.Combine(folder, "old")).FullName, "b.log", "2");

            Assert.Equal(new[] { Path.Combine(folder, "a.log") }, new LogDataManager().CollectInformation(folder));
            Assert.Throws<DirectoryNotFoundException>(() => new LogDataManager().CollectInformation(Path.Combine(Root, "none")));
        }

        [Fact]
        public void LocationValidate_WantsDriveRootGoodCharactersAndExistingParent()
        {
            var service = new InformationLocationValidateService();
            WinDir(@"C:\LR");

            Assert.True(service.IsInformationLocationValid(@"C:\LR\a.txt"));
            Assert.False(service.IsInformationLocationValid(@"C:\Missing\a.txt"));
            Assert.False(service.IsInformationLocationValid(@"C:\LR\a?.txt"));
            Assert.False(service.IsInformationLocationValid(@"\\server\share"));
            Assert.False(service.IsInformationLocationValid("C:"));
            Assert.False(service.IsInformationLocationValid(null));
        }

        [Fact]
        public void LocationValidate_CreateFileDirectory_EmptiesAnExistingFile()
        {
            var file = Path.Combine(Root, "a.txt");
            File.WriteAllText(file, "old");

            new InformationLocationValidateService().CreateFileDirectory(file);

            Assert.Equal(0, new FileInfo(file).Length);
        }

        [Fact]
        public void SystemInformation_FailureIsSwallowed()
        {
            var file = Path.Combine(Root, "missing", "SystemInformation.txt");

            new SystemInformationManager().WriteSystemInformation(file);

            Assert.False(File.Exists(file));
        }

        [Fact]
        public void SqlServerErrorLog_AbsentServerThrows()
        {
            Assert.ThrowsAny<Exception>(() => new SqlServerErrorLogManager().GetSqlSeverLogPath());
        }
    }
}
