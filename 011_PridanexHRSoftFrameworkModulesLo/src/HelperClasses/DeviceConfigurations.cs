using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Entities;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.HelperClasses
{
    /// <summary>
    /// <see cref="DeviceConfigurations"/> holds all device-keys, plus their log/config form1-destination-info-file locations
    /// </summary>
    /// <since>2.0.13</since>
    [KnownType(typeof(DeviceConfigurationList))]
    public class DeviceConfigurations : BaseEntity
    {
        /// <summary>
        /// Gets seilaize automatically; Get or sets the device configuration list.
        /// </summary>
        /// <value>The device configuration list.</value>
        [DataMember()]
        public DeviceConfigurationList DeviceConfigurationList { get; set; }

        ///<inheritdoc />
        public override object Deserialize(string serialized)
        {
            // Returns a new object built from the text; this instance is not filled in, so callers
            // must use the result.
            return SerializationHelper.Deserialize<DeviceConfigurations>(serialized);
        }

        ///<inheritdoc />
        public override string Serialize()
        {
            // Pairs with Deserialize: text produced here can be read back into a new
            // DeviceConfigurations.
            return SerializationHelper.Serialize(this);
        }
    }
}
