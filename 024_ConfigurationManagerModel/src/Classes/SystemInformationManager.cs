/*
 * Builds one plain-text report about the local machine and writes it as UTF-8 to the given path.
 * WriteSystemInformation sets the section order and adds the headers. The first section comes from
 * SystemInformation (Environment and DriveInfo values). Most later sections come from
 * DeviceInformation, which dumps every WMI instance of a named Win32 class. The last section comes
 * from EventViewerInformation, which lists the Application event log. The class has no fields, so
 * calls share no state and need no order; each helper builds and returns its own string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using ConfigurationManagerModel.Interfaces;



namespace ConfigurationManagerModel.Classes
{
    public class SystemInformationManager : ISystemInformationManager
    {

        /// <summary>
        /// Sections are appended in a fixed order and the file is written only at the end.
        /// Win32_Processor is queried in both the CPU and the Processor sections, so its instances
        /// appear twice in the report.
        /// </summary>
        public void WriteSystemInformation(string path )
        {
            var systemInformation = new StringBuilder( string.Empty);
            // The bare catch takes any exception from building or writing and returns without a
            // sign to the caller. DeviceInformation and EventViewerInformation do not catch their
            // WMI or event log setup errors, so one failing class ends the whole report. Because
            // File.WriteAllText is the last step, in that case no file is written at all, not even
            // a partial one.
            try{
                systemInformation.AppendLine("-----------------System Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(SystemInformation());

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------Serial Port Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_SerialPort")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------Serial Port Configuration Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_SerialPortConfiguration")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------Serial Port Setting Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_SerialPortSetting")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------System Driver Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_SystemDriver")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------Network Adapter Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_NetworkAdapter")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------Network Connecion Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_NetworkConnection")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------USB Hub Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_USBHub")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------USB Controller Device Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_USBControllerDevice")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------USB Controller Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_USBController")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------Graphic Card Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_DisplayConfiguration")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------CPU Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_Processor")));

                systemInformation.AppendLine();
                systemInformation.AppendLine();
                systemInformation.AppendLine("-----------------CDROM Drive Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_CDROMDrive")));

                // From this header on, the two blank lines used before earlier headers are
                // dropped. A header then follows the blank line that DeviceInformation ends each
                // instance with. If the previous class had no instances, the header follows the
                // blank line after the previous header.
                systemInformation.AppendLine("-----------------System Devices Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_SystemDevices")));

                systemInformation.AppendLine("-----------------BIOS Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_BIOS")));

                systemInformation.AppendLine("-------------Operating System Information----------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_OperatingSystem")));

                systemInformation.AppendLine("-----------System BIOS Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_SystemBIOS")));

                systemInformation.AppendLine("-----------Processor Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_Processor")));

                systemInformation.AppendLine("-----------Physical Memory Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_PhysicalMemory")));

                systemInformation.AppendLine("-----------Cache Memory Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_CacheMemory")));

                systemInformation.AppendLine("-----------------Local Drives Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation(("Win32_LogicalDisk")));

                systemInformation.AppendLine("-----------------Video Controller Information--------------");
                systemInformation.AppendLine();
                systemInformation.Append(DeviceInformation("Win32_VideoController"));
                systemInformation.AppendLine("---------Event Viewer Information (Ereignis)----------");
                systemInformation.AppendLine();
                systemInformation.Append(EventViewerInformation());

                // File.WriteAllText creates or overwrites the file. With Encoding.UTF8 the file
                // starts with a byte order mark. The target directory must already exist, or this
                // throws into the catch above.
                File.WriteAllText( path, systemInformation.ToString(), Encoding.UTF8);
            }catch
            {
                
            }
        }

        /// <summary>
        /// Prints each instance of a WMI class as "Name: value" lines, with a blank line after
        /// every instance. The property names come from the class definition. A null instance value
        /// prints as "[UNSUPPORTED]". Each line gets the format's own NewLine plus AppendLine's, so
        /// properties are separated by blank lines. For example, a Caption value of COM1 gives
        /// "Caption: COM1", then an empty line.
        /// </summary>
        private string DeviceInformation(string stringIn)
        {
           var deviceInformation = new StringBuilder(string.Empty);
            var winInformationClass = new ManagementClass(stringIn);

            // The WMI query and the class definition lookup are outside any try here. An unknown
            // class name or a WMI failure propagates to WriteSystemInformation.
            ManagementObjectCollection instances = winInformationClass.GetInstances();
            // Taking the names from the class rather than from each instance gives every instance
            // the same property list in the same order.
            PropertyDataCollection properties = winInformationClass.Properties;
            foreach (ManagementObject mo in instances)
            {
                foreach (PropertyData property in properties)
                {
                    // A failure reading one property drops only that line, and the rest of the
                    // instance is still written.
                    try
                    {
                        var value = mo.Properties[property.Name].Value;

                        if (value != null)
                        {
                            deviceInformation.AppendLine(String.Format("{0}: {1}{2}", property.Name, value, Environment.NewLine));
                        }
                        else
                        {
                            deviceInformation.AppendLine(String.Format("{0}: [UNSUPPORTED]{1}", property.Name, Environment.NewLine));
                        }
                    }
                    catch
                    {

                    }
                }
                deviceInformation.AppendLine();
            }
            winInformationClass.Dispose();
            instances.Dispose();
            return deviceInformation.ToString();
        }

        /// <summary>
        /// Writes Environment values and one block per drive. Its lines end in "\n" rather than
        /// Environment.NewLine, unlike the WMI sections. If something throws outside the per-drive
        /// try, the outer catch returns whatever was built up to that point.
        /// </summary>
        private string SystemInformation()
        {
            var systemInformation = new StringBuilder(string.Empty);
            try
            {
                systemInformation.AppendFormat("Operation System:  {0}\n", Environment.OSVersion);

                if (Environment.Is64BitOperatingSystem)
                {
                    systemInformation.AppendFormat("\t\t  64 Bit Operating System\n");
                }
                else
                {
                    systemInformation.AppendFormat("\t\t  32 Bit Operating System\n");
                }

                systemInformation.AppendFormat("SystemDirectory:  {0}\n", Environment.SystemDirectory);
                systemInformation.AppendFormat("ProcessorCount:  {0}\n", Environment.ProcessorCount);
                systemInformation.AppendFormat("UserDomainName:  {0}\n", Environment.UserDomainName);
                systemInformation.AppendFormat("UserName: {0}\n", Environment.UserName);
                systemInformation.AppendFormat("LogicalDrives:\n");

                // Reading VolumeLabel, DriveFormat or the size properties throws for a drive that
                // is not ready, such as an empty optical drive. All AppendFormat arguments are
                // evaluated before anything is appended, so such a drive contributes no partial
                // block and is simply left out.
                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    try
                    {
                        systemInformation.AppendFormat("\t " + "Drive: {0}\n\t\t " + "VolumeLabel: {1}\n\t\t " + "DriveType: {2}\n\t\t " +
                                         "DriveFormat: {3}\n\t\t " + "TotalSize: {4}\n\t\t " + "AvailableFreeSpace: {5}\n", d.Name, d.VolumeLabel, d.DriveType, d.DriveFormat, d.TotalSize, d.AvailableFreeSpace);
                    }
                    catch
                    {
                        
                    }
                }

                systemInformation.AppendFormat("SystemPageSize:  {0}\n", Environment.SystemPageSize);
                // Environment.Version is the runtime version, not the OS version. This last line
                // has no trailing newline; the AppendLine calls in WriteSystemInformation supply
                // the break before the next header.
                systemInformation.AppendFormat("Version:  {0}", Environment.Version);


            }
            catch
            {

            }

            return systemInformation.ToString();
        }

        /// <summary>
        /// Reads every entry of the local Application event log, so this section grows with the
        /// size of that log. Each entry gets six labelled lines and a dashed separator. The method
        /// has no try, so an error opening or reading the log propagates to WriteSystemInformation
        /// and stops the report.
        /// </summary>
        private string EventViewerInformation()
        {
            var eventInformation = new StringBuilder(string.Empty);
            const string logName = "Application";
            var log = new EventLog(logName);
            EventLogEntryCollection eventLogEntryCollection = log.Entries;

            eventInformation.AppendLine();

            foreach (EventLogEntry eventLog in eventLogEntryCollection)
            {
                eventInformation.AppendLine(string.Format("Level:{0}", eventLog.EntryType));
                eventInformation.AppendLine(string.Format("Category:{0}", eventLog.Category));
                // InstanceId holds the full event identifier, including its high qualifier bits.
                // It can therefore differ from the event ID that Event Viewer displays.
                eventInformation.AppendLine(string.Format("Event id::{0}", eventLog.InstanceId));
                eventInformation.AppendLine(string.Format("Message:{0}", eventLog.Message));
                eventInformation.AppendLine(string.Format("Source:{0}", eventLog.Source));
                eventInformation.AppendLine(string.Format("Date:{0}", eventLog.TimeGenerated));
                eventInformation.AppendLine("--------------------------------");
            }
            log.Dispose();
            return eventInformation.ToString();
        }
    }
}
