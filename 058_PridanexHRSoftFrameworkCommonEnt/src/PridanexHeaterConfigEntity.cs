namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Utils;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Pridanex heater configuration entity class which represents heater configuration.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexHeaterConfigEntity))]
    public class PridanexHeaterConfigEntity : BaseEntity, IPridanexHeaterConfigEntity
    {
        #region Member Fields

        /// <summary>
        /// Backing field of the bottom boost zone 1.
        /// </summary>
        [DataMember]
        private int _bottomBoostZone1;

        /// <summary>
        /// Backing field of the bottom boost zone 2.
        /// </summary>
        [DataMember]
        private int _bottomBoostZone2;

        /// <summary>
        /// Backing field of the bottom boost zone 3.
        /// </summary>
        [DataMember]
        private int _bottomBoostZone3;

        /// <summary>
        /// Backing field of the bottom heater zone 1 fixed state.
        /// </summary>
        [DataMember]
        private bool _bottomHeaterFixed1;

        /// <summary>
        /// Backing field of the bottom heater zone 2 fixed state.
        /// </summary>
        [DataMember]
        private bool _bottomHeaterFixed2;

        /// <summary>
        /// Backing field of the bottom heater zone 3 fixed state.
        /// </summary>
        [DataMember]
        private bool _bottomHeaterFixed3;

        /// <summary>
        /// Backing field of the bottom zone 1 enabled state.
        /// </summary>
        [DataMember]
        private bool _bottomZone1Enabled;

        /// <summary>
        /// Backing field of the bottom zone 2 enabled state.
        /// </summary>
        [DataMember]
        private bool _bottomZone2Enabled;

        /// <summary>
        /// Backing field of the bottom zone 3 enabled state.
        /// </summary>
        [DataMember]
        private bool _bottomZone3Enabled;

        /// <summary>
        /// Backing field of the contact offset.
        /// </summary>
        [DataMember]
        private int _contactOffset;

        /// <summary>
        /// Backing field of the fan.
        /// </summary>
        [DataMember]
        private byte _fan;

        /// <summary>
        /// Backing field of the heater balance.
        /// </summary>
        [DataMember]
        private byte _heaterBalance;

        /// <summary>
        /// Backing field of the hot air enabled state.
        /// </summary>
        [DataMember]
        private bool _hotAirEnabled;

        /// <summary>
        /// Backing field of the IR2 fan balance.
        /// </summary>
        [DataMember]
        private byte _ir2FanBalance;

        /// <summary>
        /// Backing field of the IR enabled state.
        /// </summary>
        [DataMember]
        private bool _irEnabled;

        /// <summary>
        /// Backing field of the pipette heating enabled state.
        /// </summary>
        [DataMember]
        private bool _pipetteHeatingEnabled;

        /// <summary>
        /// Collection of heater configuration time zone.
        /// </summary>
        [DataMember]
        private List<Guid> _timeZones;

        /// <summary>
        /// Backing field of the top inner zone enabled state.
        /// </summary>
        [DataMember]
        private bool _topInnerZoneEnabled;

        /// <summary>
        /// Backing field of the top outer zone enabled state.
        /// </summary>
        [DataMember]
        private bool _topOuterZoneEnabled;

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexHeaterConfigEntity"/> class.
        /// </summary>
        public PridanexHeaterConfigEntity()
        {
            // The list must be non-null because TimeZones, InsertTimeZone and RemoveTimeZone use
            // it without a null check. This class overrides no Validate, so no heater value is
            // range-checked and no errors are ever recorded here.
            this._timeZones = new List<Guid>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexHeaterConfigEntity"/> class by a given ID.
        /// </summary>
        /// <param name="id">PridanexHeaterConfig id.</param>
        public PridanexHeaterConfigEntity(Guid id)

            : this()
        {
            // The ID is set after the list exists. This constructor adds nothing else.
            ID = id;
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the bottom boost zone1.
        /// </summary>
        /// <value>
        /// The bottom boost zone1.
        /// </value>
        public int BottomBoostZone1
        {
            get
            {
                return this._bottomBoostZone1;
            }

            set
            {
                // No range check applies. Any int, including negative values, is stored, and only
                // the change notification from SetProperty follows.
                SetProperty(ref this._bottomBoostZone1, value);
            }
        }

        /// <summary>
        /// Gets or sets the bottom boost zone2.
        /// </summary>
        /// <value>
        /// The bottom boost zone2.
        /// </value>
        public int BottomBoostZone2
        {
            get
            {
                return this._bottomBoostZone2;
            }

            set
            {
                // Same rule as zone 1: any int is stored unchecked.
                SetProperty(ref this._bottomBoostZone2, value);
            }
        }

        /// <summary>
        /// Gets or sets the bottom boost zone3.
        /// </summary>
        /// <value>
        /// The bottom boost zone3.
        /// </value>
        public int BottomBoostZone3
        {
            get
            {
                return this._bottomBoostZone3;
            }

            set
            {
                // Same rule as zone 1: any int is stored unchecked.
                SetProperty(ref this._bottomBoostZone3, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [bottom heater fixed1].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [bottom heater fixed1]; otherwise, <c>false</c>.
        /// </value>
        public bool BottomHeaterFixed1
        {
            get
            {
                return this._bottomHeaterFixed1;
            }

            set
            {
                // The fixed flags are independent of the zone enabled flags. Nothing here stops a
                // zone from being fixed while disabled.
                SetProperty(ref this._bottomHeaterFixed1, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [bottom heater fixed2].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [bottom heater fixed2]; otherwise, <c>false</c>.
        /// </value>
        public bool BottomHeaterFixed2
        {
            get
            {
                return this._bottomHeaterFixed2;
            }

            set
            {
                SetProperty(ref this._bottomHeaterFixed2, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [bottom heater fixed3].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [bottom heater fixed3]; otherwise, <c>false</c>.
        /// </value>
        public bool BottomHeaterFixed3
        {
            get
            {
                return this._bottomHeaterFixed3;
            }

            set
            {
                SetProperty(ref this._bottomHeaterFixed3, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [bottom zone1 enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [bottom zone1 enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool BottomZone1Enabled
        {
            get
            {
                return this._bottomZone1Enabled;
            }

            set
            {
                // The zone enabled flags are not cross-checked against the boost values or the
                // fixed flags.
                SetProperty(ref this._bottomZone1Enabled, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [bottom zone2 enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [bottom zone2 enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool BottomZone2Enabled
        {
            get
            {
                return this._bottomZone2Enabled;
            }

            set
            {
                SetProperty(ref this._bottomZone2Enabled, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [bottom zone3 enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [bottom zone3 enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool BottomZone3Enabled
        {
            get
            {
                return this._bottomZone3Enabled;
            }

            set
            {
                SetProperty(ref this._bottomZone3Enabled, value);
            }
        }

        /// <summary>
        /// Gets or sets the contact offset.
        /// </summary>
        /// <value>
        /// The contact offset.
        /// </value>
        public int ContactOffset
        {
            get
            {
                return this._contactOffset;
            }

            set
            {
                // Any int is accepted, including zero and negative offsets.
                SetProperty(ref this._contactOffset, value);
            }
        }

        /// <summary>
        /// Gets or sets the fan.
        /// </summary>
        /// <value>
        /// The fan.
        /// </value>
        public byte Fan
        {
            get
            {
                return this._fan;
            }

            set
            {
                // The only bound is the byte type itself, 0 to 255. A wider value must be cast by
                // the caller, and the cast truncates, so 256 becomes 0.
                SetProperty(ref this._fan, value);
            }
        }

        /// <summary>
        /// Gets or sets the heater balance.
        /// </summary>
        /// <value>
        /// The heater balance.
        /// </value>
        public byte HeaterBalance
        {
            get
            {
                return this._heaterBalance;
            }

            set
            {
                // As with Fan, the range is 0 to 255 from the type alone, with no further check.
                SetProperty(ref this._heaterBalance, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [hot air enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [hot air enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool HotAirEnabled
        {
            get
            {
                return this._hotAirEnabled;
            }

            set
            {
                // This flag is stored independently of IREnabled. Both, either or neither may be
                // true.
                SetProperty(ref this._hotAirEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets the IR2 fan balance.
        /// </summary>
        /// <value>
        /// The IR2 fan balance.
        /// </value>
        public byte IR2FanBalance
        {
            get
            {
                return this._ir2FanBalance;
            }

            set
            {
                // This is limited to 0 to 255 by the byte type only.
                SetProperty(ref this._ir2FanBalance, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [ir enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [ir enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IREnabled
        {
            get
            {
                return this._irEnabled;
            }

            set
            {
                SetProperty(ref this._irEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [pipette heating enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [pipette heating enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool PipetteHeatingEnabled
        {
            get
            {
                return this._pipetteHeatingEnabled;
            }

            set
            {
                // This flag has no dependency on any heater zone flag.
                SetProperty(ref this._pipetteHeatingEnabled, value);
            }
        }

        /// <summary>
        /// Collection of heater configuration time zone to be set/get.
        /// </summary>
        public IReadOnlyList<Guid> TimeZones
        {
            // AsReadOnly wraps the live list, so later inserts and removals show through a wrapper
            // already handed out. After the setter replaces the list, an old wrapper keeps showing
            // the previous list.
            get
            {
                // Return as read only!
                return this._timeZones.AsReadOnly();
            }

            // The incoming sequence is copied, so later changes to the caller's list do not affect
            // this entity. A null value throws from the List constructor. Duplicates and
            // Guid.Empty are accepted here, unlike in InsertTimeZone. HasChanged becomes true even
            // when the contents are identical.
            set
            {
                // Set internal member!
                this._timeZones = new List<Guid>(value);

                // Mark as changed, because this is no collection so we cannot know if it was changed!
                this.HasChanged = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [top inner zone enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [top inner zone enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool TopInnerZoneEnabled
        {
            get
            {
                return this._topInnerZoneEnabled;
            }

            set
            {
                // This is independent of TopOuterZoneEnabled. No combination is rejected.
                SetProperty(ref this._topInnerZoneEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [top outer zone enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [top outer zone enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool TopOuterZoneEnabled
        {
            get
            {
                return this._topOuterZoneEnabled;
            }

            set
            {
                // This is independent of TopInnerZoneEnabled. No combination is rejected.
                SetProperty(ref this._topOuterZoneEnabled, value);
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>PridanexHeaterConfigEntity clone</returns>
        public override object Clone()
        {
            // The copy is made by a text round trip, so the time zone list in the copy is a
            // separate list with the same IDs.
            return Deserialize(Serialize());
        }

        /// <summary>
        /// Deserializes the specified serialized at entity.
        /// </summary>
        /// <param name="serialized">The serialized.</param>
        /// <returns>Deserialized entity.</returns>
        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexHeaterConfigEntity>(serialized);
        }

        /// <summary>
        /// Inserts the time zone into collection.
        /// </summary>
        /// <param name="timeZone">The time zone.</param>
        /// <returns> Whether the insertion of time zone is successful or not. </returns>
        public bool InsertTimeZone(Guid timeZone)
        {
            // To check whether the time zone is empty.
            if (timeZone.Equals(Guid.Empty))
            {
                // Rejecting Guid.Empty here is what lets the check below read a default result
                // from FirstOrDefault as "not present". Without this early return, an empty ID
                // would be added every time.
                return false;
            }

            // To check whether the time zone is already present in collection.
            if (this._timeZones.FirstOrDefault(t => t.Equals(timeZone)).Equals(Guid.Empty))
            {
                // Add the time zone to the collection.
                this._timeZones.Add(timeZone);
            }
            else
            {
                // Find the time zone ID that has to be updated.
                int updateIndex = this._timeZones.FindIndex(t => t.Equals(timeZone));
                // For an ID already in the list, this branch writes back the same value. The list
                // stays unchanged, yet HasChanged still becomes true and the method returns true.
                // Duplicates are never added.
                if (updateIndex < 0)
                {
                    return false;
                }

                // Update time zone ID.
                this._timeZones[updateIndex] = timeZone;
            }

            // Changed data availability status.
            this.HasChanged = true;

            // Return as true, means the time zone has been inserted successfully.
            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="IBaseEntity" /> is equal to this instance.
        /// </summary>
        /// <param name="compare">The <see cref="IBaseEntity" /> object to compare.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="IBaseEntity" /> is equal to this instance; otherwise,
        /// <c>false</c>.
        /// </returns>
        public override bool IsEqual(IBaseEntity compare)
        {
            return ComparisonHelper.IsEqual(this, compare);
        }

        /// <summary>
        /// Removes the time zone ID from collection.
        /// </summary>
        /// <param name="timeZoneID">The time zone ID.</param>
        public void RemoveTimeZone(Guid timeZoneID)
        {
            // To find the index of time zone ID.
            int removeIndex = this._timeZones.FindIndex(t => t.Equals(timeZoneID));

            // To check whether requested time zone ID is present in the collection.
            if (removeIndex < 0)
            {
                // Skip remove operation, if the requested time zone ID is not
                // present in the collection.
                return;
            }

            // Remove the requested time zone ID in collection.
            this._timeZones.RemoveAt(removeIndex);

            // Changed data availability status.
            this.HasChanged = true;
        }

        /// <summary>
        /// Serializes this instance to a string.
        /// </summary>
        /// <returns>Serialized recordset.</returns>
        public override string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }
        #endregion Public Methods
    }
}
