using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.HelperClasses;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Interfaces;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Manager
{
    /// <summary>
    /// Reads the device configurations (log, parameter and positioning result locations of each
    /// device) from DeviceConfigs.xml beside the program; without a readable file the list is empty.
    /// </summary>
    public class PridanexLogConfigurationManager : IPridanexLogConfigurationManager
    {
        private const string CONFIG_FILE_NAME = "DeviceConfigs.xml";

        private readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PridanexLogConfigurationManager()
        {
            DeviceConfigs = new List<IPridanexLogConfigurationEntity>();
            var configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIG_FILE_NAME);
            if (!File.Exists(configFile))
            {
                return;
            }

            try
            {
                var configurations = (DeviceConfigurations)new DeviceConfigurations().Deserialize(File.ReadAllText(configFile));
                if (configurations?.DeviceConfigurationList != null)
                {
                    DeviceConfigs = configurations.DeviceConfigurationList;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is SerializationException)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error while reading the device configurations", exception);
                }
            }
        }

        /// <inheritdoc />
        public IList<IPridanexLogConfigurationEntity> DeviceConfigs { get; set; }
    }
}
