using System;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexTimeZoneEntity : IBaseEntity, System.ComponentModel.INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Each time zone carries its own heater configuration.
        /// </summary>
        IPridanexHeaterConfigEntity HeaterConfig { get; set; }

        /// <summary>
        /// Ties the zone to a profile, matching IPridanexProfileEntity.TimeZones.
        /// </summary>
        Guid ProfileID { get; set; }

        int Temperature { get; set; }

        int TimeValue { get; set; }

        string TimeZoneName { get; set; }

        /// <summary>
        /// A plain int, separate from the Guid ID set through SetTimeZoneID.
        /// </summary>
        int TimeZoneNumber { get; set; }

        PridanexTimeZoneType TimeZoneType { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the ID of this time zone.
        /// </summary>
        /// <param name="id">ID to be set.</param>
        void SetTimeZoneID(Guid id);

        #endregion
    }
}
