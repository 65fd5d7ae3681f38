using System.Collections.Generic;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Entities;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.HelperClasses
{
    /// <summary>
    /// Represents a collection of information locations.
    /// </summary>
    /// <since>2.0.13</since>
    [KnownType(typeof(InfoLocations))]
    [CollectionDataContract(ItemName = "InfoLocations")]
    public class InfoLocations : List<PridanexDirectoryEntity>
    {
        /// <inheritdoc cref="InfoLocations"/>
        public InfoLocations()
        {
        }

        /// <inheritdoc cref="InfoLocations"/>
        public InfoLocations(int count) : base(count)
        {
        }
    }
}
