/*
 * Holds the device list that DeviceManager reads and writes with XmlSerializer: each device has a
 * name and directory entries pairing a description label with a directory path.
 */
using System.Collections.Generic;

namespace ConfigurationManagerModel.Classes
{
    public class DeviceConfigurations
    {
        public List<DeviceConfig> DeviceConfigurationList { get; set; }

    }

    [System.Serializable]
    public class DeviceConfig
    {
        public string DeviceName { get; set; }
        public List<Diretory> InfoDirList { get; set; }

    }

    [System.Serializable]
    public class Diretory
    {
        public string Description { get; set; }
        public string DirInformation { get; set; }
    }
}
