using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    /// <summary>
    /// Also raises PropertyChanged, so bound views can follow edits; of the entity interfaces only
    /// this one and IPridanexTimeZoneEntity do.
    /// </summary>
    public interface IPridanexProfileEntity : IBaseEntity, System.ComponentModel.INotifyPropertyChanged
    {
        #region Properties

        PridanexAdapterType Adapter { get; set; }

        string BoardName { get; set; }

        int CalibrationValue { get; set; }

        int CircuitBoardPosX { get; set; }

        int CircuitBoardPosY { get; set; }

        string ComponentName { get; set; }

        /// <summary>
        /// A byte, so values stay within 0 to 255.
        /// </summary>
        byte DesolderProfile { get; set; }

        /// <summary>
        /// Documents and TimeZones hold full entities, while Users holds only IDs. Single entries
        /// change through the Insert and Remove methods, and each setter replaces the whole list.
        /// </summary>
        IReadOnlyList<IPridanexDocumentEntity> Documents { get; set; }

        HeaterHeadType HeaterHead { get; set; }

        PridanexHeaterHeadPositionType HeaterHeadPosition { get; set; }

        /// <summary>
        /// Nested entities: image processing parameters and placer position each carry their own ID
        /// through IBaseEntity.
        /// </summary>
        ICalnoMexParametersEntity ImageProcessingParameter { get; set; }

        /// <summary>
        /// Initial and maximum temperatures are whole numbers, just like Temperature on each time
        /// zone.
        /// </summary>
        int InitialTemperature { get; set; }

        /// <summary>
        /// Gets or sets a value showing if the profile of this instance is different than the profile saved in the FW.
        /// </summary>
        /// <value>
        /// True if the profile is not different.
        /// </value>
        bool IsSynchronized { get; set; }

        int MaxTemperature { get; set; }

        ObjectLensType ObjectLens { get; set; }

        PridanexPinOrientationType Orientation { get; set; }

        PipetteType Pipette { get; set; }

        SupplyType ComponentSupplyType { get; set; }

        IPridanexPlacerPositionEntity PlacerPosition { get; set; }

        PridanexProcessSteps ProcessSteps { get; set; }

        string ProfileName { get; set; }

        BitmapSource ProfileThumbnail { get; set; }

        ProfileType ProfileType { get; set; }

        /// <summary>
        /// Same type that TemperatureControlSensorChangedEvent.GetSensorTemperature switches on;
        /// values other than IRS, TC1, TC2 and TC3 throw there.
        /// </summary>
        PridanexSensorType Sensor { get; set; }

        int TemperaturLiquid { get; set; }

        int TempraturePipette { get; set; }

        IReadOnlyList<IPridanexTimeZoneEntity> TimeZones { get; set; }

        IReadOnlyList<Guid> Users { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Inserts a document to the list of documents.
        /// </summary>
        /// <param name="document">Document to be added.</param>
        /// <returns>True for successful insert.</returns>
        bool InsertDocument(IPridanexDocumentEntity document);

        /// <summary>
        /// Inserts a time zone to the list of time zones.
        /// </summary>
        /// <param name="timeZone">TimeZone to be added.</param>
        /// <returns>True for successful insert.</returns>
        bool InsertTimeZone(IPridanexTimeZoneEntity timeZone);

        /// <summary>
        /// Inserts a user ID to the list of users.
        /// </summary>
        /// <param name="userID">UserID to be added.</param>
        /// <returns>True for successful insert.</returns>
        bool InsertUser(Guid userID);

        /// <summary>
        /// Removes a document from the list of documents.
        /// </summary>
        /// <param name="documentID">Document ID.</param>
        void RemoveDocument(Guid documentID);

        /// <summary>
        /// Removes a timeZone from the list of TimeZones.
        /// </summary>
        /// <param name="timeZoneID">TimeZone ID.</param>
        void RemoveTimeZone(Guid timeZoneID);

        /// <summary>
        /// Removes a userID from the list of users.
        /// </summary>
        /// <param name="userID">UserID.</param>
        void RemoveUser(Guid userID);

        #endregion
    }
}
