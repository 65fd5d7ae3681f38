/*
 * A serializable list of log configuration entries. Its data contract names each element
 * DeviceConfigurationList and lists PridanexLogConfigurationEntity as a known type, so items typed
 * by the interface can be deserialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Entities;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Interfaces;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.HelperClasses
{
    [CollectionDataContract(ItemName = "DeviceConfigurationList")]
    [KnownType(typeof(PridanexLogConfigurationEntity))]
    public class DeviceConfigurationList : List<IPridanexLogConfigurationEntity>
    { }
}
