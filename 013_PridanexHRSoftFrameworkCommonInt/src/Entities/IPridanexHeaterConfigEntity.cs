using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using System;
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    /// <summary>
    /// Heater settings for one time zone; IPridanexTimeZoneEntity reaches them through HeaterConfig.
    /// </summary>
    public interface IPridanexHeaterConfigEntity : IBaseEntity
    {
        #region Properties

        int BottomBoostZone1 { get; set; }

        int BottomBoostZone2 { get; set; }

        int BottomBoostZone3 { get; set; }

        bool BottomHeaterFixed1 { get; set; }

        bool BottomHeaterFixed2 { get; set; }

        bool BottomHeaterFixed3 { get; set; }

        bool BottomZone1Enabled { get; set; }

        bool BottomZone2Enabled { get; set; }

        bool BottomZone3Enabled { get; set; }

        int ContactOffset { get; set; }

        /// <summary>
        /// Fan, HeaterBalance and IR2FanBalance are bytes, so each ranges from 0 to 255.
        /// </summary>
        byte Fan { get; set; }

        byte HeaterBalance { get; set; }

        bool HotAirEnabled { get; set; }

        byte IR2FanBalance { get; set; }

        bool IREnabled { get; set; }

        bool PipetteHeatingEnabled { get; set; }

        /// <summary>
        /// Read-only list of IDs. Single entries change through InsertTimeZone and RemoveTimeZone,
        /// while the setter replaces the whole list.
        /// </summary>
        IReadOnlyList<Guid> TimeZones { get; set; }

        bool TopInnerZoneEnabled { get; set; }

        bool TopOuterZoneEnabled { get; set; }

        #endregion

        #region Methods
        
        /// <summary>
        /// Inserts a time zone ID to the list of time zone IDs.
        /// </summary>
        /// <param name="timeZone">TimeZoneID to be added.</param>
        /// <returns>True for successful insert.</returns>
        bool InsertTimeZone(Guid timeZone);

        /// <summary>
        /// Removes a timeZone from the list of TimeZones.
        /// </summary>
        /// <param name="timeZoneID">TimeZone ID.</param>
        void RemoveTimeZone(Guid timeZoneID);

        #endregion
    }
}
