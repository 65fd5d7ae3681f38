namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    using Pridanex.HRSoft.Framework.Common.Entities.Properties;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Utils;

    /// <summary>
    /// Container for nested structures
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexContainerEntity))]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose needs to implemented in parent class.")]
    public class PridanexContainerEntity : BaseEntity, IPridanexContainerEntity
    {
        /// <summary>
        /// Defines type for parent entity element
        /// </summary>
        [DataMember]
        private byte _containerType;

        /// <summary>
        /// Name containers value. Used for Display and as first ordering creteria.
        /// </summary>
        [DataMember]
        private string _containerValue;

        /// <summary>
        /// ID of parent container
        /// </summary>
        [DataMember]
        private Guid? _parentID;

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexContainerEntity" /> class.
        /// </summary>
        public PridanexContainerEntity()
        {
            // A new container starts with an error under ContainerValue, since that value is still
            // null.
            this.ValidateProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexContainerEntity"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public PridanexContainerEntity(Guid id)
            : this()
        {
            // Replaces the generated ID through SetProperty, so the instance starts marked as
            // changed.
            this.ID = id;
        }

        /// <summary>
        /// Gets or sets the container type.
        /// </summary>
        /// <value>The type of the container.</value>
        public byte ContainerType
        {
            get { return this._containerType; }
            // Any byte value from 0 to 255 is stored; nothing here validates it.
            set { this.SetProperty(ref this._containerType, value); }
        }

        /// <summary>
        /// Gets or sets the container value.
        /// </summary>
        /// <value>The container value.</value>
        public string ContainerValue
        {
            get { return this._containerValue; }
            set
            {
                // Validation runs only when the value actually changed, so assigning the same text
                // again raises no ErrorsChanged.
                if (this.SetProperty(ref this._containerValue, value))
                {
                    this.Validate("ContainerValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent ID.
        /// </summary>
        /// <value>The parent ID.</value>
        public Guid? ParentID
        {
            get { return this._parentID; }
            // null is stored as given; ParentID is not validated.
            set { this.SetProperty(ref this._parentID, value); }
        }

        /// <summary>
        /// Creates a deep copy of an existing Business Entity
        /// </summary>
        /// <returns>Returns an deep copy of this instance</returns>
        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "is reviewed and OK.")]
        public override object Clone()
        {
            // Copies by a round trip through Serialize and Deserialize; the result is typed object
            // and needs a cast.
            return this.Deserialize(this.Serialize());
        }

        /// <summary>
        /// Creates an instance of this type from its binary string form
        /// </summary>
        /// <param name="serialized">binary string representation of this instance</param>
        /// <returns>an desrialized instance of this object type</returns>
        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "is reviewed and OK.")]
        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexContainerEntity>(serialized);
        }

        /// <summary>
        /// Determines whether the compared object is equal to this instance.
        /// </summary>
        /// <param name="compare">The compare object.</param>
        /// <returns>
        ///     <c>true</c> if the compared object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "is reviewed and OK.")]
        public override bool IsEqual(IBaseEntity compare)
        {
            return ComparisonHelper.IsEqual(this, compare);
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Provide no invalid result in any case")]
        public override bool IsValid()
        {
            // Uses the same whitespace rule as Validate, so a value of only spaces both records an
            // error and fails here.
            return base.IsValid() && !string.IsNullOrWhiteSpace(this._containerValue);
        }

        /// <summary>
        /// Creates a binary string reresentation of an instance
        /// </summary>
        /// <returns>binary string representation of the instance</returns>
        public override string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        /// <summary>
        /// Validates the specified member name.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        protected override void Validate([CallerMemberName] string memberName = "")
        {
            if (string.IsNullOrWhiteSpace(memberName))
            {
                return;
            }

            IList<string> errors = new List<string>();

            // With no default branch, any other name falls through with an empty list, which
            // clears that name's errors and still raises ErrorsChanged.
            switch (memberName)
            {
                case "ContainerValue":
                    if (string.IsNullOrWhiteSpace(this._containerValue))
                    {
                        errors.Add(Resources.InvalidEntityData_Message);
                    }

                    break;
            }

            // Errors are stored before the event so handlers reading GetErrors see the new state.
            this.SetErrors(memberName, errors);
            this.RaiseErrorsChanged(memberName);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        private void ValidateProperties()
        {
            // Only ContainerValue is checked at construction.
            this.Validate("ContainerValue");
        }
    }
}
