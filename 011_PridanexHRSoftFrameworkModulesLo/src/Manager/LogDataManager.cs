using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Interfaces;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Manager
{
    /// <summary>
    /// Writes the files of a log report (comments, screenshot, system and device information) and
    /// lists the files of an information location.
    /// </summary>
    public class LogDataManager : ILogDataManager
    {
        /// <summary>
        /// WMI classes whose instances are listed in the system information, in this order.
        /// </summary>
        private static readonly string[] WmiClasses =
        {
            "Win32_OperatingSystem", "Win32_BIOS", "Win32_Processor", "Win32_PhysicalMemory", "Win32_LogicalDisk",
            "Win32_VideoController", "Win32_NetworkAdapter", "Win32_SerialPort", "Win32_USBController", "Win32_USBHub",
            "Win32_SystemDriver"
        };

        ///<inheritdoc />
        public List<string> CollectInformation(string infoLocation)
        {
            // Full paths of the files directly in the folder, without subfolders.
            return new List<string>(Directory.GetFiles(infoLocation));
        }

        ///<inheritdoc />
        public void SaveScreenShotInFile(Stream stream, string screenShotLocation)
        {
            using (stream)
            using (var file = File.Create(screenShotLocation))
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(file);
            }
        }

        ///<inheritdoc />
        public void WriteComments2File(IPridanexLogInfoEntity logInfo, string commentFileLocation)
        {
            var comments = new StringBuilder();
            comments.AppendLine($"Company name: {logInfo.CompanyName}");
            comments.AppendLine($"E-mail address: {logInfo.EmailAdress}");
            comments.AppendLine("Problem description:");
            comments.AppendLine(logInfo.ProblemDescription);
            File.WriteAllText(commentFileLocation, comments.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Puts the firmware, software and serial number block in front of the file's contents.
        /// </summary>
        public void WriteDeviceInformations2File(FileInfo pFile, IPridanexLogInfoEntity logInfoEntity)
        {
            var deviceInformation = new StringBuilder();
            deviceInformation.AppendLine($"Firmware version:  {logInfoEntity.FirmwareVersion}");
            deviceInformation.AppendLine($"Software version:  {logInfoEntity.SoftwareVersion}");
            deviceInformation.AppendLine($"Serial number:  {logInfoEntity.SerialNumber}");
            deviceInformation.AppendLine();
            var contents = File.ReadAllText(pFile.FullName);
            File.WriteAllText(pFile.FullName, deviceInformation + contents, Encoding.UTF8);
        }

        /// <summary>
        /// Writes the environment and the WMI information of this computer into the file (replacing
        /// it), then the device information in front of it. A WMI class that cannot be read leaves
        /// its section empty.
        /// </summary>
        public void WriteSystemInformation(string sysFilePath, IPridanexLogInfoEntity logInfo, CancellationToken cancellationToken = default)
        {
            var systemInformation = new StringBuilder();
            systemInformation.AppendLine("-----------------System Information--------------");
            systemInformation.AppendLine($"Operation System:  {Environment.OSVersion}");
            systemInformation.AppendLine($"64 Bit Operating System:  {Environment.Is64BitOperatingSystem}");
            systemInformation.AppendLine($"ProcessorCount:  {Environment.ProcessorCount}");
            systemInformation.AppendLine($"MachineName:  {Environment.MachineName}");
            systemInformation.AppendLine($"UserName:  {Environment.UserName}");
            systemInformation.AppendLine($"Version:  {Environment.Version}");
            systemInformation.AppendLine();

            foreach (var wmiClass in WmiClasses)
            {
                cancellationToken.ThrowIfCancellationRequested();
                systemInformation.AppendLine($"-----------------{wmiClass}--------------");
                systemInformation.AppendLine(WmiInformation(wmiClass));
            }

            cancellationToken.ThrowIfCancellationRequested();
            File.WriteAllText(sysFilePath, systemInformation.ToString(), Encoding.UTF8);
            WriteDeviceInformations2File(new FileInfo(sysFilePath), logInfo);
        }

        /// <summary>
        /// Lists every property of every instance of the WMI class, one instance after another.
        /// </summary>
        private static string WmiInformation(string wmiClass)
        {
            var information = new StringBuilder();
            try
            {
                using (var managementClass = new ManagementClass(wmiClass))
                using (var instances = managementClass.GetInstances())
                {
                    foreach (var instance in instances)
                    {
                        foreach (var property in instance.Properties)
                        {
                            information.AppendLine($"{property.Name}:  {property.Value}");
                        }
                        information.AppendLine();
                    }
                }
            }
            catch (Exception exception) when (exception is ManagementException || exception is COMException || exception is PlatformNotSupportedException || exception is NotImplementedException)
            {
            }

            return information.ToString();
        }
    }
}
