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
    /// Entity for Archive Collection. This collection holds all data for a complete board to be used on any device
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexArchiveEntity))]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose needs to implemented in parent class.")]
    public class PridanexArchiveEntity : BaseEntity, IPridanexArchiveEntity
    {
        /// <summary>
        /// Name of the board
        /// </summary>
        [DataMember]
        private string _boardName;

        /// <summary>
        /// Name of the component
        /// </summary>
        [DataMember]
        private string _componentName;

        /// <summary>
        /// Creation Date of Archive
        /// </summary>
        [DataMember]
        private DateTime _creationDate = DateTime.Now;

        /// <summary>
        /// Profile for requirement
        /// </summary>
        private IPridanexProfileEntity _profile;

        /// <summary>
        /// Name of profile for requirement
        /// </summary>
        [DataMember]
        private string _profileName;

        /// <summary>
        /// Remark for the archive
        /// </summary>
        [DataMember]
        private string _remark;

        /// <summary>
        /// Serialized binary image document data
        /// </summary>
        [DataMember]
        private byte[] _serializedDocument;

        /// <summary>
        /// Serialized profile
        /// </summary>
        [DataMember]
        private string _serializedProfile;

        /// <summary>
        /// Id of profile for requirement
        /// </summary>
        [DataMember]
        private Guid _serializedProfileID;

        /// <summary>
        /// Tracking Identifier used for identifiying the archive
        /// </summary>
        [DataMember]
        private string _trackingID;

        /// <summary>
        /// ID of user who did last change
        /// </summary>
        [DataMember]
        private Guid? _userID;

        /// <summary>
        /// Name of the user in readable format for display
        /// </summary>
        private string _userName;

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexArchiveEntity" /> class.
        /// </summary>
        public PridanexArchiveEntity()
        {
            // Runs validation once at construction, so a new archive starts with an error under
            // SerializedProfile and HasErrors is true until a non-empty profile is set.
            this.ValidateProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexArchiveEntity"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public PridanexArchiveEntity(Guid id)
            : this()
        {
            // Runs after this(), so the generated ID is replaced; because this goes through
            // SetProperty, an archive built this way starts with HasChanged true.
            this.ID = id;
        }

        /// <summary>
        /// Gets or sets the name of the board
        /// </summary>
        /// <value>The board name.</value>
        public string BoardName
        {
            get { return this._boardName; }
            set { this.SetProperty(ref this._boardName, value); }
        }

        /// <summary>
        /// Gets or sets the name of the component ntype
        /// </summary>
        /// <value>The name of the component.</value>
        public string ComponentName
        {
            get { return this._componentName; }
            set { this.SetProperty(ref this._componentName, value); }
        }

        /// <summary>
        /// Gets or sets the last creation date
        /// </summary>
        /// <value>The creation date.</value>
        public DateTime CreationDate
        {
            get { return this._creationDate; }
            // The field starts at the local time when the instance was built.
            set { this.SetProperty(ref this._creationDate, value); }
        }

        /// <summary>
        /// Gets or sets the profile for requirement
        /// </summary>
        /// <value>The profile.</value>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Reviewed")]
        public IPridanexProfileEntity Profile
        {
            get { return this._profile; }
            set
            {
                // Reference comparison: an equal but distinct profile object still counts as a
                // change. Unlike the other setters this raises no PropertyChanged and goes through
                // the virtual HasChanged setter rather than the field. The field carries no
                // [DataMember], unlike the profile name, ID and serialized content.
                if (!ReferenceEquals(this._profile, value))
                {
                    this._profile = value;
                    this.HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of profile for requirement
        /// </summary>
        /// <value>The name of the profile.</value>
        public string ProfileName
        {
            get { return this._profileName; }
            set { this.SetProperty(ref this._profileName, value); }
        }

        /// <summary>
        /// Gets or sets the remark.
        /// </summary>
        /// <value>The remark.</value>
        public string Remark
        {
            get { return this._remark; }
            set { this.SetProperty(ref this._remark, value); }
        }

        /// <summary>
        /// Gets or sets the serialized document.
        /// </summary>
        /// <value>The serialized document.</value>
        public byte[] SerializedDocument
        {
            get { return this._serializedDocument; }
            // SetProperty compares byte arrays by reference, so bytes changed inside the current
            // array are neither detected nor reported.
            set { this.SetProperty(ref this._serializedDocument, value); }
        }

        /// <summary>
        /// Gets or sets the serialized profile. THAT IS THE PROFILE CONTENT
        /// </summary>
        /// <value>The serialized profile.</value>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Reviewed")]
        public string SerializedProfile
        {
            get { return this._serializedProfile; }
            set
            {
                // Validate reads the backing field, so it must run after the assignment. It runs
                // even when the value did not change, so assigning the same profile again still
                // raises ErrorsChanged.
                this.SetProperty(ref this._serializedProfile, value);
                this.Validate("SerializedProfile");
            }
        }

        /// <summary>
        /// Gets or sets the serialized profile ID.
        /// </summary>
        /// <value>The serialized profile ID.</value>
        public Guid SerializedProfileID
        {
            get { return this._serializedProfileID; }
            set { this.SetProperty(ref this._serializedProfileID, value); }
        }

        /// <summary>
        /// Gets or sets the tracking ID.
        /// </summary>
        /// <value>The tracking ID.</value>
        public string TrackingID
        {
            get
            {
                return this._trackingID;
            }

            set
            {
                this.SetProperty(ref this._trackingID, value);
            }
        }

        /// <summary>
        /// Gets or sets the ID of the user who did the last change
        /// </summary>
        /// <value>The user ID.</value>
        public Guid? UserID
        {
            get { return this._userID; }
            set { this.SetProperty(ref this._userID, value); }
        }

        /// <summary>
        /// Gets or sets the name of the user in readable format for display
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get { return this._userName; }
            // The field behind UserName has no [DataMember], unlike the one behind UserID.
            set { this.SetProperty(ref this._userName, value); }
        }

        /// <summary>
        /// Creates a deep copy of an existing Business Entity
        /// </summary>
        /// <returns>Returns an deep copy of this instance</returns>
        public override object Clone()
        {
            // Copies by a round trip through Serialize and Deserialize, so the copy holds only
            // what that string form carries; the result is typed object and needs a cast.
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
            return SerializationHelper.Deserialize<PridanexArchiveEntity>(serialized);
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
            // Validate only flags a null or empty profile, but this check rejects whitespace too,
            // so a profile of only spaces records no error yet still fails here.
            return base.IsValid() && (!string.IsNullOrWhiteSpace(this.SerializedProfile));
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
            // An empty name would file errors under an empty key, which GetErrors never returns;
            // it is skipped with no event.
            if (string.IsNullOrWhiteSpace(memberName))
            {
                return;
            }

            // A new list on every call; left empty, it makes SetErrors remove the entry.
            IList<string> errors = new List<string>();

            switch (memberName)
            {
                case "SerializedProfile":
                    if (string.IsNullOrEmpty(this._serializedProfile))
                    {
                        errors.Add(Resources.PridanexRoleEntity_RoleName_Empty_Message);
                    }

                    break;

                // Any other name ends with an empty list, which clears that name's errors and
                // still raises ErrorsChanged.
                default:
                    break;
            }

            // Errors are stored before the event so handlers that call GetErrors see the new
            // state.
            this.SetErrors(memberName, errors);
            this.RaiseErrorsChanged(memberName);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        private void ValidateProperties()
        {
            // SerializedProfile is the only property checked at construction.
            this.Validate("SerializedProfile");
        }
    }
}
