/*
 * Describes one numbered, named entry (a type, an integer time value, a temperature, a profile ID
 * and an optional heater configuration) as a serializable entity. Assigning a heater configuration
 * also calls InsertTimeZone on it with this entity's current ID, linking the two. Validation
 * covers only the heater configuration. Its error entry is computed once in the constructor, while
 * IsValid re-checks the configuration's own IsValid on every call. SetTimeZoneID replaces the ID
 * afterwards and marks the entity changed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Entities.Properties;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Utils;

namespace Pridanex.HRSoft.Framework.Common.Entities
{
    /// <summary>
    /// The KnownType for PridanexHeaterConfigEntity lets the serializer handle the interface-typed
    /// heater field when it holds that concrete type.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexTimeZoneEntity))]
    [KnownType(typeof(PridanexHeaterConfigEntity))]
    public class PridanexTimeZoneEntity : BaseEntity, IPridanexTimeZoneEntity
    {
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Fields
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        [DataMember]
        private IPridanexHeaterConfigEntity _heaterConfig;

        /// <summary>
        /// Only an ID is kept for the profile, with no profile object referenced; it stays
        /// Guid.Empty until set.
        /// </summary>
        [DataMember]
        private Guid _profileID;

        [DataMember]
        private int _temperature;

        [DataMember]
        private int _timeValue;

        [DataMember]
        private string _timeZoneName;

        [DataMember]
        private int _timeZoneNumber;

        [DataMember]
        private PridanexTimeZoneType _timeZoneType;

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Properties
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- Heater Configuration

        public IPridanexHeaterConfigEntity HeaterConfig
        {
            get => _heaterConfig;
            set
            {
                // SetProperty runs first, then the link. InsertTimeZone runs on every assignment
                // of a non-null value, including reassigning the same object, while assigning null
                // calls nothing. The setter does not re-run Validate, so the recorded HeaterConfig
                // errors stay as computed in the constructor.
                SetProperty(ref _heaterConfig, value, nameof(HeaterConfig));
                // The ID passed is the one in place at assignment time; a later SetTimeZoneID does
                // not call InsertTimeZone again.
                _heaterConfig?.InsertTimeZone(ID);
            }
        }

        #endregion

        #region -------------------- ProfileID

        public Guid ProfileID
        {
            get => _profileID;
            set => SetProperty(ref _profileID, value, nameof(ProfileID));
        }

        #endregion

        #region -------------------- Temperature

        public int Temperature
        {
            get => _temperature;
            // Temperature, TimeValue and TimeZoneNumber are plain ints stored as given, with no
            // range check.
            set => SetProperty(ref _temperature, value, nameof(Temperature));
        }

        #endregion

        #region -------------------- TimeValue

        public int TimeValue
        {
            get => _timeValue;
            set => SetProperty(ref _timeValue, value, nameof(TimeValue));
        }

        #endregion

        #region -------------------- TimeZoneName

        public string TimeZoneName
        {
            get => _timeZoneName;
            set => SetProperty(ref _timeZoneName, value, nameof(TimeZoneName));
        }

        #endregion

        #region -------------------- TimeZoneNumber

        public int TimeZoneNumber
        {
            get => _timeZoneNumber;
            set => SetProperty(ref _timeZoneNumber, value, nameof(TimeZoneNumber));
        }

        #endregion

        #region -------------------- TimeZoneType

        public PridanexTimeZoneType TimeZoneType
        {
            get => _timeZoneType;
            set => SetProperty(ref _timeZoneType, value, nameof(TimeZoneType));
        }

        #endregion

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Constructor(s)
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- PridanexTimeZoneEntity()

        public PridanexTimeZoneEntity()
        {
            // HeaterConfig is still null at this point, so the HeaterConfig error list is set
            // empty.
            ValidateProperties();
        }

        #endregion

        #region -------------------- PridanexTimeZoneEntity(Guid id)

        /// <summary>
        /// Chains to this(), so validation has already run when the ID is assigned.
        /// </summary>
        public PridanexTimeZoneEntity(Guid id) : this()
        {
            ID = id;
        }

        #endregion

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Methods
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- Clone()

        public override object Clone()
        {
            // A round trip through Serialize and Deserialize, so the heater configuration in the
            // clone is a new object rebuilt from the text, not the original instance.
            return Deserialize(Serialize());
        }

        #endregion

        #region -------------------- Deserialize(string serialized)

        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexTimeZoneEntity>(serialized);
        }

        #endregion

        #region -------------------- IsEqual(IBaseEntity compare)

        public override bool IsEqual(IBaseEntity compare)
        {
            return ComparisonHelper.IsEqual(this, compare);
        }

        #endregion

        #region -------------------- IsValid()

        public override bool IsValid()
        {
            // A missing heater configuration counts as valid; one that is present must pass its
            // own IsValid, checked afresh on each call.
            return base.IsValid() && (HeaterConfig == null || HeaterConfig.IsValid());
        }

        #endregion

        #region -------------------- Serialize()

        public override string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        #endregion

        public void SetTimeZoneID(Guid id)
        {
            // Sets the ID without a property-changed notification, but flags HasChanged so the
            // change is still tracked.
            ID = id;
            HasChanged = true;
        }

        #region -------------------- Validate(string memberName)

        protected override void Validate([CallerMemberName] string memberName = "")
        {
            // A blank member name leaves the error state unchanged.
            if (string.IsNullOrWhiteSpace(memberName))
                return;

            IList<string> errorsToAdd = new List<string>();

            if (memberName.Equals(nameof(HeaterConfig)))
            {
                // HeaterConfig and _heaterConfig read the same field, so the null test guards the
                // IsValid call.
                if (HeaterConfig != null && !_heaterConfig.IsValid())
                    errorsToAdd.Add(Resources.InvalidEntityData_Message);
            }

            SetErrors(memberName, errorsToAdd);
            RaiseErrorsChanged(memberName);
        }

        private void ValidateProperties()
        {
            Validate(nameof(HeaterConfig));
        }

        #endregion

        //*********************************************************************
    }
}
