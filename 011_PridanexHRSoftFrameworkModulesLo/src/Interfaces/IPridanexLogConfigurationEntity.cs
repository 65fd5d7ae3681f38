using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Interfaces
{
    /// <summary>
    /// Represents Reworks Information Object
    /// </summary>
    public interface IPridanexLogConfigurationEntity : IBaseEntity
    {
        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        PridanexReworkDeviceType DeviceType { get; }

        /// <summary>
        /// Gets or sets the log file location.
        /// </summary>
        /// <value>The log file location.</value>
        string LogFileLocation { get; set; }

        /// <summary>
        /// Gets or sets the parameter files location.
        /// </summary>
        /// <value>The parameter files location.</value>
        string ParameterFilesLocation { get; set; }

        /// <summary>
        /// Gets or sets the positioning results location.
        /// </summary>
        /// <value>The positioning results location.</value>
        string PositioningResultsLocation { get; set; }
    }
}
