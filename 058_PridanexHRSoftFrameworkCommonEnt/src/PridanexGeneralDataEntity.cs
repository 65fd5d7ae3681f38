namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using Pridanex.HRSoft.Framework.Common.Entities.Properties;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Utils;

    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Class that represents an pridanex general key-value relation, which stores the data in
    /// binary and string format.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexGeneralDataEntity))]
    public class PridanexGeneralDataEntity : BaseEntity, IPridanexGeneralDataEntity
    {
        #region Member Fields

        /// <summary>
        /// Backing field of the binary value.
        /// </summary>
        [DataMember]
        private byte[] _binaryValue;

        /// <summary>
        /// Backing field of the creation time.
        /// </summary>
        [DataMember]
        private DateTime _creationTime;

        /// <summary>
        /// Backing field of the data type.
        /// </summary>
        [DataMember]
        private string _dataType;

        /// <summary>
        /// Backing field of the key.
        /// </summary>
        [DataMember]
        private string _key;

        /// <summary>
        /// Backing field of the string value.
        /// </summary>
        [DataMember]
        private string _stringValue;

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexGeneralDataEntity"/> class.
        /// </summary>
        public PridanexGeneralDataEntity()
        {
            // The creation time is the local clock at construction. The setter below can overwrite
            // it without any validation.
            this._creationTime = DateTime.Now;
            // Starting with an empty array rather than null means the "binary or string" check
            // passes for a fresh instance. A new entity with only a key set is therefore valid
            // even though StringValue is still null.
            this._binaryValue = new byte[0];
            // This runs before any key exists, so a new instance always starts with an error
            // recorded under Key. The binary and string checks pass here because the binary value
            // is the empty array, not null.
            this.ValidateProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexGeneralDataEntity"/> class by a given ID.
        /// </summary>
        /// <param name="id">PridanexGeneralDataKeyValue id.</param>
        public PridanexGeneralDataEntity(Guid id)

            : this()
        {
            // The ID is assigned after the chained constructor has already run validation. The ID
            // plays no part in these checks.
            ID = id;
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the data byte collection.
        /// </summary>
        /// <value>
        /// The byte collection.
        /// </value>
        public byte[] BinaryValue
        {
            get
            {
                return this._binaryValue;
            }

            set
            {
                // Validation runs only when SetProperty reports a change. CallerMemberName passes
                // "BinaryValue" from inside this setter. The new value is stored even if it fails
                // the check.
                if (SetProperty(ref this._binaryValue, value))
                {
                    // Validate inserted binary value.
                    this.Validate();
                }
            }
        }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        /// <value>
        /// The creation time.
        /// </value>
        public DateTime CreationTime
        {
            get
            {
                return this._creationTime;
            }

            set
            {
                SetProperty(ref this._creationTime, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>
        /// The type of the data.
        /// </value>
        public string DataType
        {
            get
            {
                return this._dataType;
            }

            set
            {
                SetProperty(ref this._dataType, value);
            }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string Key
        {
            get
            {
                return this._key;
            }

            set
            {
                // Only a real change triggers validation. A null, empty or whitespace key is
                // stored and recorded as an error, not rejected.
                if (SetProperty(ref this._key, value))
                {
                    // Validate inserted key.
                    this.Validate();
                }
            }
        }

        /// <summary>
        /// Gets the string data.
        /// </summary>
        /// <value>
        /// The string data.
        /// </value>
        public string StringValue
        {
            get
            {
                return this._stringValue;
            }

            set
            {
                // Errors are kept per member name, so this re-checks only the StringValue entry. A
                // message stored earlier under BinaryValue for the same condition stays until
                // BinaryValue is set again.
                if (SetProperty(ref this._stringValue, value))
                {
                    // Validate inserted string value.
                    this.Validate();
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>PridanexGeneralDataEntity clone</returns>
        public override object Clone()
        {
            // The copy is built by a full text round trip, so it shares no array or string
            // reference with this instance. It costs a serialize and a parse on every call.
            return Deserialize(Serialize());
        }

        /// <summary>
        /// Deserializes the specified serialized at entity.
        /// </summary>
        /// <param name="serialized">The serialized.</param>
        /// <returns>Deserialized entity.</returns>
        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexGeneralDataEntity>(serialized);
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
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// Recordset validation status.
        /// </returns>
        public override bool IsValid()
        {
            // Check whether key, string and binary value is null.
            return base.IsValid() && !string.IsNullOrWhiteSpace(this._key)
                                  && (!string.IsNullOrWhiteSpace(this._stringValue) || this._binaryValue != null);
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
        /// Validates the specified member.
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

            // Check whether binary value is changed?
            if (memberName.Equals(nameof(this.BinaryValue)))
            {
                // Check whether value of binary and string is null?
                if (this.BinaryValue == null && string.IsNullOrWhiteSpace(this.StringValue))
                {
                    // Binary value is not available.
                    validationMessages.Add(Resources.InvalidEntityData_Message);
                }
            }

            // Check whether key is changed?
            else if (memberName.Equals(nameof(this.Key)))
            {
                // Check whether value of key is null?
                if (string.IsNullOrWhiteSpace(this.Key))
                {
                    // Key value is not available.
                    validationMessages.Add(Resources.InvalidEntityData_Message);
                }
            }

            // Check whether string value is changed?
            else if (memberName.Equals(nameof(this.StringValue)))
            {
                // Check whether value of string is null?
                if (this.BinaryValue == null && string.IsNullOrWhiteSpace(this.StringValue))
                {
                    // String value is not available.
                    validationMessages.Add(Resources.InvalidEntityData_Message);
                }
            }

            // This is called even when the list is empty, so a check that now passes is reported
            // the same way as a failing one.
            SetErrors(memberName, validationMessages);

            // The event fires after the errors are stored, so handlers reading the errors see the
            // result of this check.
            RaiseErrorsChanged(memberName);
        }

        /// <summary>
        /// Validates all available properties.
        /// </summary>
        private void ValidateProperties()
        {
            // BinaryValue and StringValue share one condition but are recorded under separate
            // names. That is why both are checked here.
            this.Validate(nameof(this.BinaryValue));
            this.Validate(nameof(this.Key));
            this.Validate(nameof(this.StringValue));
        }
        #endregion Public Methods
    }
}
