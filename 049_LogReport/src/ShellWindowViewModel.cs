/*
 * Builds the view model for a WPF shell window that packs one configured device's log files,
 * parameter files, system information and positioning results into a single zip archive. User
 * comments and an optional picture go into the same archive. The constructor resolves the
 * configuration file path, loads the device entries from that file into AvailableDevices and
 * preselects the first one. The save command is enabled only while NecessaryInfo reports valid,
 * and it does its work on a worker task. There, InitInformationManagers writes the comments file,
 * fills the two shared path lists and the system-information file, then calls ZipAllFiles, which
 * reads those lists and clears them once the archive is saved. Services are resolved from the
 * Unity container when needed, and errors are shown in message boxes instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ConfigurationManagerModel.Classes;
using Ionic.Zip;
using LogReport.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity; 
using Microsoft.Win32;
using System.Windows.Forms;

namespace LogReport
{
    public class ShellWindowViewModel : BindableBase
    {
        /// <summary>
        /// Name of the configuration file that InitConfig appends to the configuration directory.
        /// </summary>
        private const string configFilename = "DeviceConfigs.xml";

        #region Variables

        private string _zipFileDestinationLocation;
        private string _pictureLocation;

        #endregion

        #region Constructor


        /// <summary>
        /// InitConfig must run before InitDevice, because InitDevice reads ConfigDir, which
        /// InitConfig turns from a directory into a full file path. AvailableDevices must exist
        /// before InitDevice adds to it. If no device loads, SelectedDevice stays null.
        /// </summary>
        public ShellWindowViewModel(IUnityContainer container)
        {
            _container = container;
            InitConfig();
            AvailableDevices= new List<DeviceInfoModel>();
            InitDevice();
            SelectedDevice = AvailableDevices.FirstOrDefault();

            SaveZipFileCommand = new RelayCommand<object>(ExecuteSaveZipFileCommand, CanExecuteSaveZipFileCommand);
            NecessaryInfo = new NecessaryInformationModel();
        }
        #endregion

        #region Properties

        //Model
        public NecessaryInformationModel NecessaryInfo { get;  set; }
        
        //Collection
        public List<DeviceInfoModel> AvailableDevices { get; set; }
       
         
        /// <summary>
        /// The inequality check skips SetProperty when the same device is assigned again; otherwise
        /// SetProperty stores the value and raises PropertyChanged for the binding.
        /// </summary>
        public DeviceInfoModel SelectedDevice   
        {
            get { return _selectedDevice; }
            set
            {
                if ( _selectedDevice != value)
                {
                    SetProperty(ref _selectedDevice, value);
                }
            }
        }
        /// <summary>
        /// Starts as the configuration directory from the field initializer; after InitConfig it
        /// holds the full path of the configuration file inside that directory.
        /// </summary>
        public string ConfigDir
        {
            get { return _configDir; }
            set
            {
                if (_configDir != value)
                {
                    SetProperty(ref _configDir, value);
                }
            }
        }
        public string PictureLocation
        {
            get { return _pictureLocation; }
            set
            {
                if (_pictureLocation != value)
                {
                    SetProperty(ref _pictureLocation, value);
                }
            }
        }


       
        /// <summary>
        /// A bool despite its name. It is set to true before the save task starts and reset to
        /// false both inside the task and in the command's finally block.
        /// </summary>
        public bool BusyIndicatorVisibility
        {
            get { return _busyIndicatorVisibility; }
            set
            {
                if (_busyIndicatorVisibility != value)
                {
                    SetProperty(ref _busyIndicatorVisibility, value); 

                }
            }
        }

        /// <summary>
        /// Folder picked through OpenFileCommand. It is checked for write access before each save
        /// and is the directory the zip file is written into.
        /// </summary>
        public string ZipFileDestinationLocation
        {
            get { return _zipFileDestinationLocation; }
            set
            {
                if (_zipFileDestinationLocation != value)
                {
                    SetProperty(ref _zipFileDestinationLocation, value);
                }
            }
        }

      
        #endregion

        #region Commands

        //Select the folder in which the zip file is saved
        private ICommand _openFileCommand;
        public ICommand OpenFileCommand
        {
            get
            {

                // The command is created on first access and the same instance is returned on
                // later reads.
                return _openFileCommand ?? (_openFileCommand = new DelegateCommand(ExecuteOpenFileommand));

            }
        }

        //Save all the checked log data and system information into a Zip file 
        public ICommand SaveZipFileCommand { get; set; }

        private ICommand _pictureOpenCommand;

        public ICommand PictureOpenCommand
        {
            get
            {
               return _pictureOpenCommand ?? (_pictureOpenCommand=new DelegateCommand(ExecutePictureOpenCommand));
            }
        }


        #endregion

        #region Can and  Execute Command Methods
        /// <summary>
        /// Enablement depends only on NecessaryInfo.IsValid, so the save button follows the
        /// validity of the entered information.
        /// </summary>
        private bool CanExecuteSaveZipFileCommand(object obj)
        {
            return NecessaryInfo.IsValid; 
        }


        /// <summary>
        /// An async void command handler, so every failure must be caught here. Exceptions thrown
        /// inside the action come back at the await and are shown in a message box. The finally
        /// block clears the busy flag whether the save succeeded, was refused or failed.
        /// </summary>
        private async void ExecuteSaveZipFileCommand(object obj)
        {
            try
            {
                var action = new Action(() =>
                {

                    var writableService = _container.Resolve<IsDirectoryWritsbleService>();
                    // Both checks are needed before collecting, because InitInformationManagers
                    // and ZipAllFiles use SelectedDevice and ZipFileDestinationLocation without
                    // checking them again.
                    if (writableService.IsDirectoryWritable(ZipFileDestinationLocation) && SelectedDevice != null)
                    {
                        InitInformationManagers();

                        BusyIndicatorVisibility = false;
                        System.Windows.Forms.MessageBox.Show("All the selected files are successfully saved in zip file !!");
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("You do not have the right to save zip to the selected directory, please select a another one !!");
                    }

                });

                BusyIndicatorVisibility = true;

                await Task.Run(action);

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Error:{0}", ex.Message));
            }
            finally
            {
                BusyIndicatorVisibility = false;
            }
        }
        #endregion

        #region Helper Methods 
        
        /// <summary>
        /// Working folder where the system-information and comments files are created. Those files
        /// are reused, not recreated, on each save.
        /// </summary>
        private string _systemInfoDirectory = @"C:\HRTemp\HRLogsTemp";
        private string _systemInforFileName = @"SystemInformation.txt";
        private string _commentsFileName = "Comments.txt";
        /// <summary>
        /// Paths collected by InitInformationManagers for ZipAllFiles; cleared before each collection
        /// and after each successful save.
        /// </summary>
        private readonly List<string> _allLogFileNameList = new List<string>();
        private readonly List<string> _allParameterFileNameList = new List<string>();
        private string _configDir = @"C:\ProgramData\PRIDANEX GmbH\LogReport";
        /// <summary>
        /// Set by WriteComments2File; ZipAllFiles adds this file to the root of the archive when
        /// the path is non-empty.
        /// </summary>
        private string _commentFileFullLocation;
        private bool _busyIndicatorVisibility;
        private readonly IUnityContainer _container; 
        private DeviceInfoModel _selectedDevice;

        /// <summary>
        /// Loads devices only when ConfigDir names an existing file. A null result from
        /// GetDeviceConfigs shows a message and leaves the list empty. Any exception is shown, not
        /// thrown, so the constructor carries on with whatever devices were added before the
        /// failure.
        /// </summary>
        private  void InitDevice()
        {
            try
            {
                if (!string.IsNullOrEmpty(ConfigDir))
                {
                    if (File.Exists(ConfigDir))
                    {
                        var manager = _container.Resolve<DeviceManager>();

                        var deviceConfigInfo =  manager.GetDeviceConfigs(ConfigDir);

                        if (deviceConfigInfo == null)
                        {
                            System.Windows.Forms.MessageBox.Show(
                                "No devices are configurated,please check your configuration file or you can select another configuration file !!");
                        }
                        else
                        {
                            foreach (var deviceConfig in deviceConfigInfo)
                            {
                                var device = new DeviceInfoModel();
                                Assign(device, deviceConfig);
                                AvailableDevices.Add(device);

                            }

                        }
                    }
                   
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Error:{0}",ex.Message)); 
            }
           
            
        }

        /// <summary>
        /// Maps directory entries by position: index 0 is log files, 1 is parameter files, 2 is
        /// positioning results. The count decides which sections are visible; for example, a count
        /// of 2 shows log and parameter files and hides positioning results. A count of 0 or more
        /// than 3 leaves flags and locations at their defaults, and a null list returns after only
        /// the name is set.
        /// </summary>
        private void Assign(DeviceInfoModel device, DeviceConfig deviceConfig)
        {
            device.DeviceName = deviceConfig.DeviceName;
            if (deviceConfig.InfoDirList == null)
            {
                return;
            }
          

            switch (deviceConfig.InfoDirList.Count)
            {

                case 1:
                    device.LogFilesVisibility = true;
                    device.ParameterFileVisibility = false;
                    device.PositionResultsVisibility = false;

                    device.LogFileDescription = deviceConfig.InfoDirList[0].Description;

                    device.LogFileLocation = deviceConfig.InfoDirList[0].DirInformation;
                    break;

                case 2:
                    device.LogFilesVisibility = true;
                    device.ParameterFileVisibility = true;
                    device.PositionResultsVisibility = false;

                    device.LogFileDescription = deviceConfig.InfoDirList[0].Description;
                    device.ParameterFilesDescription = deviceConfig.InfoDirList[1].Description;

                    device.LogFileLocation = deviceConfig.InfoDirList[0].DirInformation;
                    device.ParameterFilesLocation = deviceConfig.InfoDirList[1].DirInformation;
                    break;

                case 3:
                    device.LogFilesVisibility = true;
                    device.ParameterFileVisibility = true;
                    device.PositionResultsVisibility = true;

                    device.LogFileDescription = deviceConfig.InfoDirList[0].Description;
                    device.ParameterFilesDescription = deviceConfig.InfoDirList[1].Description;
                    device.PositioningResultsDescription = deviceConfig.InfoDirList[2].Description;

                    device.LogFileLocation = deviceConfig.InfoDirList[0].DirInformation;
                    device.ParameterFilesLocation = deviceConfig.InfoDirList[1].DirInformation;
                    device.PositioningResultsLocation = deviceConfig.InfoDirList[2].DirInformation;
                    break;

            }



        }
        

        private void ExecutePictureOpenCommand()
        {
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog()
                {
                    DefaultExt = ".png",
                    Filter = "JPG Files (*.jpg)|*.jpg|PNG Files (*.png)|*.png|JPEG Files (*.jpeg)|*.jpeg"
                };

                // ShowDialog returns a nullable bool. Only an explicit false returns early, so a
                // null result also goes on to read FileName.
                var result = openFileDialog.ShowDialog();

                //Be careful with this bool? judgement
                if (result == false)
                {
                    return; 
                }

                 PictureLocation = openFileDialog.FileName; 
            }
            catch (Exception ex)
            { 
                System.Windows.Forms.MessageBox.Show(string.Format("Errors:{0}", ex.Message));
            }
        }

        private void ExecuteOpenFileommand()
        {
            try
            {
                // The using block disposes the Windows Forms dialog. Only OK changes the
                // destination; cancelling keeps the previous folder.
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.ShowNewFolderButton = true;
                    DialogResult result = dialog.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        ZipFileDestinationLocation = dialog.SelectedPath;
                    } 
                }
            
            }
            catch (Exception ex)
            {

                System.Windows.Forms.MessageBox.Show(string.Format("Error:{0}",ex.Message ));
            }
        }

        /// <summary>
        /// Collects the selected information of the device and writes it into the zip file
        /// </summary>
        private void InitInformationManagers()
        {

            // Clearing first keeps paths left over from an earlier save that failed before
            // ZipAllFiles reached its own clearing from being archived twice.
            _allLogFileNameList.Clear();
            _allParameterFileNameList.Clear();
            // The comments file is always created, so a Comments.txt entry is always archived. It
            // is overwritten only when comments are non-empty; otherwise it keeps whatever it
            // already held.
            WriteComments2File();
            var logDataManager= _container.Resolve<LogDataManager>(); 
            var serviceInfo = _container.Resolve<InformationLocationValidateService>();
            var systemInfomanager = _container.Resolve<SystemInformationManager>();
            var sqlServerErrorLogManager = _container.Resolve<SqlServerErrorLogManager>();
            

            // Each category is collected only when the user ticked it and the validation service
            // accepts its location; rejected locations are skipped without a message.
            if(SelectedDevice.IsCheckedLogData && serviceInfo.IsInformationLocationValid(SelectedDevice.LogFileLocation))
            {
                var collectDir = logDataManager.CollectInformation(SelectedDevice.LogFileLocation); 
                _allLogFileNameList.AddRange(collectDir);

            }

            if (SelectedDevice.IsCheckedParameterData && serviceInfo.IsInformationLocationValid(SelectedDevice.ParameterFilesLocation))
            {
                var collectDir = logDataManager.CollectInformation(SelectedDevice.ParameterFilesLocation);
                _allParameterFileNameList.AddRange(collectDir);
            }


            if (SelectedDevice.IsCheckedSystemInformation)
            {
                // CreateFile makes sure the folder and file exist. WriteSystemInformation then
                // fills the file, and WriteToFile puts the firmware, software and serial-number
                // header in front of that content.
                string systemInfoFile = CreateFile(_systemInfoDirectory, _systemInforFileName);
                if (serviceInfo.IsInformationLocationValid(_systemInfoDirectory) && File.Exists(systemInfoFile))
                {
                    systemInfomanager.WriteSystemInformation(systemInfoFile);

                    if (NecessaryInfo != null)
                    {
                        var fileInfo = new FileInfo(systemInfoFile);
                        WriteToFile(fileInfo, NecessaryDeviceInformation(NecessaryInfo.FirmwareVersion,
                            NecessaryInfo.SoftwarewareVersion, NecessaryInfo.SerialNumber));


                    }
                }
            }



            // Runs last because ZipAllFiles reads the comments path and both lists filled above.
            ZipAllFiles();
           
        }

        /// <summary>
        /// Write all of the information into zip file 
        /// </summary>
        private void ZipAllFiles()
        {
            //attention this kind of initialisation:using method to initiliaze the zip 
            
            using (var zip = new ZipFile())
            {


                // The empty directory argument places the comments file and the picture at the
                // root of the archive.
                if (!string.IsNullOrEmpty(_commentFileFullLocation))
                {
                    zip.AddFile(_commentFileFullLocation, "");
                }
                if (!string.IsNullOrEmpty(PictureLocation))
                {
                    zip.AddFile(PictureLocation, "");
                }

                if (_allLogFileNameList != null)
                {
                    // Each list becomes its own folder in the archive, LogFiles and
                    // ParameterFiles. Empty lists add nothing.
                    zip.AddFiles(_allLogFileNameList.ToArray(), "LogFiles");
                }
                if (_allParameterFileNameList != null)
                {
                    zip.AddFiles(_allParameterFileNameList.ToArray(), "ParameterFiles");

                }
                // The system-information file is added whenever a save runs, even if that option
                // is unticked. In that case it holds whatever an earlier save left, or nothing.
                string systemInfoFile = CreateFile(_systemInfoDirectory, _systemInforFileName);
                zip.AddFile(systemInfoFile, "SystemInformation");

          
                
                //collect the positioning results directory

                if (SelectedDevice.IsCheckedPositioningResults && SelectedDevice.PositionResultsVisibility && Directory.Exists(SelectedDevice.PositioningResultsLocation))
                {
                    // Adds the whole directory under a PositioningResults folder. This needs the
                    // option ticked, the section visible (meaning the configuration had three
                    // entries) and the directory present.
                    zip.AddDirectory(SelectedDevice.PositioningResultsLocation, "PositioningResults");
                    //file name change
                   
                        zip.AddProgress += (s,eventArgs) =>
                        {
                            // For each AfterAddEntry progress event, the handler renames the
                            // current entry by prefixing its FileName with PositioningResults__.
                            // Other event types are ignored.
                            AddProgressEventArgs addProgress = eventArgs as AddProgressEventArgs; 
                          if (addProgress != null)
                          {
                            

                                if (addProgress.EventType==ZipProgressEventType.Adding_AfterAddEntry)
                                {
                                    addProgress.CurrentEntry.FileName = "PositioningResults__" +
                                                                        addProgress.CurrentEntry.FileName;
                                }
                          }
                           
                        };


                   


                }


                // Stamps the archive comment with the local time in the general date format.
                zip.Comment = "This zip was created at " + System.DateTime.Now.ToString("G");
                // Builds the path from the destination, HRLogs, the device name, two dashes and
                // the company name. For example, D:\Out with device DevA and company Acme gives
                // D:\Out\HRLogsDevA--Acme.zip.
                zip.Save(string.Format("{0}\\HRLogs{1}--{2}.zip", ZipFileDestinationLocation, SelectedDevice.DeviceName,NecessaryInfo.CompanyName ));


                //restore them again
                if (_allLogFileNameList != null)
                {
                    // Reached only after Save succeeds, so the lists start empty for the next
                    // save.
                    _allLogFileNameList.Clear();                    
                }
                if (_allParameterFileNameList!=null)
	            {
                    _allParameterFileNameList.Clear();                        
	            }
               
            }

            
        }
        

        /// <summary>
        /// Points _commentFileFullLocation at the comments file before anything is written, so the
        /// path is set even when there are no comments.
        /// </summary>
        public void WriteComments2File()
        {
            var commentsFile = CreateFile(_systemInfoDirectory, _commentsFileName);
            _commentFileFullLocation = commentsFile;
            if (!string.IsNullOrEmpty(NecessaryInfo.Comments))
            {
                File.WriteAllText(commentsFile, NecessaryInfo.Comments, Encoding.UTF8);
            }
        }

    

        /// <summary>
        /// Each AppendFormat ends with \n and each AppendLine adds Environment.NewLine, so every
        /// value is followed by a blank line. For example, version 1.2 yields "Firmware version:
        /// 1.2\n" plus a line break.
        /// </summary>
        public string NecessaryDeviceInformation(string firmwareversion, string softwareversion, string serialnumber)
        {
            var result = new StringBuilder(string.Empty);
            result.AppendFormat("Firmware version:  {0}\n",firmwareversion);
            result.AppendLine();
            result.AppendFormat("Software version:  {0}\n", softwareversion);
            result.AppendLine();
            result.AppendFormat("Serial number:  {0}\n", serialnumber);
            result.AppendLine();


            return result.ToString(); 
        }


        /// <summary>
        /// Prepends pData to pFile. It copies the file to a temporary file, recreates the original
        /// with FileMode.Create (which truncates it), writes the new data and then the old content
        /// read from the copy, and finally deletes the copy.
        /// </summary>
        public void WriteToFile(FileInfo pFile, string pData)
        {
            //stands for the copy of pFile
            FileInfo cFile = pFile.CopyTo(Path.GetTempFileName(), true);
            using (StreamReader r = new StreamReader(cFile.OpenRead()))
            {
                using (StreamWriter w = new StreamWriter(File.Open(pFile.FullName, FileMode.Create)))
                {
                    w.Write(pData);
                    w.Write(r.ReadToEnd());
                    w.Flush();
                }
            }

            cFile.Delete();
        }


        

        /// <summary>
        /// Creates the directory and file only when missing and never truncates an existing file.
        /// The empty using block closes the new handle at once so later writers can open the file.
        /// Returns the combined path.
        /// </summary>
        private string CreateFile(string directory, string filename)
        {

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string fullpath = Path.Combine(directory, filename);

            if (!File.Exists(fullpath))
            {
                using (File.Create(fullpath))
                {

                }
            }
            return fullpath;

        }

        /// <summary>
        /// When the directory or file is missing, it creates an empty file and has the
        /// DeviceManager write a configuration into it; otherwise it only combines the path. Either
        /// way ConfigDir ends as the file path, so this expects ConfigDir to still hold the
        /// directory when it runs.
        /// </summary>
        private void InitConfig()
        {
            var manager = _container.Resolve<ConfigurationManagerModel.Classes.DeviceManager>();


            //not need to create more than one directory 
            if (!Directory.Exists(ConfigDir) || !File.Exists(Path.Combine(ConfigDir,configFilename)))
            {
                ConfigDir = CreateFile(ConfigDir, configFilename);
                manager.WriteConfig2File(ConfigDir);
            }
            else
            {
                ConfigDir = Path.Combine(ConfigDir, configFilename); 
            }
          
        }

        #endregion
    }
}
