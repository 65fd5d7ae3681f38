using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Interfaces
{
    /// <summary>
    /// Interface für alle die auf die Konfiguration zugreifen wollen
    /// </summary>
    public interface IPridanexLogConfigurationManager
    {
        /// <summary>
        /// Gets the device configs.
        /// </summary>
        /// <value>The device configs.</value>
        IList<IPridanexLogConfigurationEntity> DeviceConfigs { get; set; }
    }
}
