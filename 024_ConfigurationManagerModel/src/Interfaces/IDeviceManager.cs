/*
 * Contract for loading the device list from a configuration file path.
 */
using System.Collections.Generic;
using ConfigurationManagerModel.Classes;

namespace ConfigurationManagerModel.Interfaces
{
    public interface IDeviceManager
    {
        List<DeviceConfig> GetDeviceConfigs(string configFilePath);
    }
}
