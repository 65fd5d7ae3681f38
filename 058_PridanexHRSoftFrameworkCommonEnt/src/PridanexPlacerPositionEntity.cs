namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using Pridanex.HRSoft.Framework.Common.Entities.Properties;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
    using Pridanex.HRSoft.Framework.Common.Utils;

    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Pridanex placer position entity class which represents individual placer position.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexPlacerPositionEntity))]
    public class PridanexPlacerPositionEntity : BaseEntity, IPridanexPlacerPositionEntity
    {
        #region Member Fields

        /// <summary>
        /// Backing field of the placer dipping mode.
        /// </summary>
        [DataMember]
        private PridanexPlaceDipModeType _placeDipMode;

        /// <summary>
        /// Backing field of the placer mode.
        /// </summary>
        [DataMember]
        private PridanexPlacerModeType _placerMode;

        /// <summary>
        /// Backing field of the placer position X.
        /// </summary>
        [DataMember]
        private int _placerPosX;

        /// <summary>
        /// Backing field of the placer position Y.
        /// </summary>
        [DataMember]
        private int _placerPosY;

        /// <summary>
        /// Backing field of the placer position Z.
        /// </summary>
        [DataMember]
        private int _placerPosZ;

        /// <summary>
        /// Backing field of the placer slow down height.
        /// </summary>
        [DataMember]
        private int _placerSlowDownHeight;

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexPlacerPositionEntity"/> class by a given ID.
        /// </summary>
        /// <param name="id">PridanexPlacerPosition id.</param>
        public PridanexPlacerPositionEntity(Guid id)
        {
            // This is the only constructor, so every instance needs an ID. No validation runs
            // here. Both modes start at their enum's zero value and all positions and the slow
            // down height start at 0, which is inside the allowed range.
            ID = id;
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the place dip mode.
        /// </summary>
        /// <value>
        /// The place dip mode.
        /// </value>
        public PridanexPlaceDipModeType PlaceDipMode
        {
            get
            {
                return this._placeDipMode;
            }

            set
            {
                // The enum value is not checked. An integer cast to this type outside the named
                // values is stored as given.
                SetProperty(ref this._placeDipMode, value);
            }
        }

        /// <summary>
        /// Gets or sets the placer mode.
        /// </summary>
        /// <value>
        /// The placer mode.
        /// </value>
        public PridanexPlacerModeType PlacerMode
        {
            get
            {
                return this._placerMode;
            }

            set
            {
                // The enum value is not checked against the named values.
                SetProperty(ref this._placerMode, value);
            }
        }

        /// <summary>
        /// Gets or sets the placer position x.
        /// </summary>
        /// <value>
        /// The placer position x.
        /// </value>
        public int PlacerPosX
        {
            get
            {
                return this._placerPosX;
            }

            set
            {
                // Any int is accepted, including negative values, and no range check applies.
                SetProperty(ref this._placerPosX, value);
            }
        }

        /// <summary>
        /// Gets or sets the placer position y.
        /// </summary>
        /// <value>
        /// The placer position y.
        /// </value>
        public int PlacerPosY
        {
            get
            {
                return this._placerPosY;
            }

            set
            {
                // Any int is accepted, and no range check applies.
                SetProperty(ref this._placerPosY, value);
            }
        }

        /// <summary>
        /// Gets or sets the placer position z.
        /// </summary>
        /// <value>
        /// The placer position z.
        /// </value>
        public int PlacerPosZ
        {
            get
            {
                return this._placerPosZ;
            }

            set
            {
                // Any int is accepted. Only PlacerSlowDownHeight carries a range rule.
                SetProperty(ref this._placerPosZ, value);
            }
        }

        /// <summary>
        /// Gets or sets the height of the placer slow down.
        /// </summary>
        /// <value>
        /// The height of the placer slow down.
        /// </value>
        public int PlacerSlowDownHeight
        {
            get
            {
                return this._placerSlowDownHeight;
            }

            set
            {
                // The allowed range is 0 to 2000 inclusive. For example, 2000 passes, while 2001
                // or -1 records the out-of-range message. The value is stored either way, and
                // validation runs only when the value actually changes.
                if (SetProperty(ref this._placerSlowDownHeight, value))
                {
                    // Validate inserted placer slow down height.
                    this.Validate();
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>PridanexPlacerPositionEntity clone</returns>
        public override object Clone()
        {
            return Deserialize(Serialize());
        }

        /// <summary>
        /// Deserializes the specified serialized at entity.
        /// </summary>
        /// <param name="serialized">The serialized.</param>
        /// <returns>Deserialized entity.</returns>
        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexPlacerPositionEntity>(serialized);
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
        /// Serializes this instance to a string.
        /// </summary>
        /// <returns>Serialized recordset.</returns>
        public override string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        /// <summary>
        /// Validation of property.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        protected override void Validate([CallerMemberName] string memberName = "")
        {
            // A blank member name leaves the stored errors untouched and raises no event.
            if (string.IsNullOrWhiteSpace(memberName))
            {
                return;
            }

            // Validation messages
            IList<string> validationMessages = new List<string>();

            // Check whether placer slow down height is changed.
            if (memberName.Equals(nameof(this.PlacerSlowDownHeight)))
            {
                // Check whether value is out of a permissible range?
                if (this.PlacerSlowDownHeight < 0 || this.PlacerSlowDownHeight > 2000)
                {
                    // Placer slow down height is out of range.
                    validationMessages.Add(Resources.PridanexPlacerPositionEntity_DropHeight_OutOfRange_Message);
                }
            }

            // This runs even with an empty list, so a height moved back into range is reported
            // like one out of range.
            SetErrors(memberName, validationMessages);

            // The event fires after the errors are stored, so handlers read the current result.
            RaiseErrorsChanged(memberName);
        }
        #endregion Public Methods
    }
}
