namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Windows.Media.Imaging;

    using Pridanex.HRSoft.Framework.Common.Entities.Properties;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Utils;

    /// <summary>
    /// Entity to manage an document
    /// </summary>
    [KnownType(typeof(PridanexDocumentEntity))]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose needs to implemented in parent class.")]
    public class PridanexDocumentEntity : BaseEntity, IPridanexDocumentEntity
    {
        /// <summary>
        /// Comment for document
        /// </summary>
        [DataMember]
        private string _comment;

        /// <summary>
        /// Creation Date of document
        /// </summary>
        [DataMember]
        private DateTime? _creationDate;

        /// <summary>
        /// Type of document in a readable format
        /// </summary>
        [DataMember]
        private string _documentType;

        /// <summary>
        /// Name of document in a readable format
        /// </summary>
        [DataMember]
        private string _name;

        /// <summary>
        /// Id of profile
        /// </summary>
        [DataMember]
        private Guid _profileID;

        /// <summary>
        /// Serialized binary document data
        /// </summary>
        [DataMember]
        private byte[] _serializedDocument;

        /// <summary>
        /// Serialized binary thumbnail data
        /// </summary>
        [DataMember]
        private byte[] _serializedThumbnail;

        /// <summary>
        /// Thumbnail of the document
        /// </summary>
        private BitmapSource _thumbnail;

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexDocumentEntity"/> class.
        /// </summary>
        public PridanexDocumentEntity()
        {
            // Set on the field, not through SetProperty, so a new document is not marked as
            // changed by its own timestamp.
            this._creationDate = DateTime.Now;

            // A new document starts with three errors, one each for Name, SerializedDocument and
            // DocumentType, since all are still empty.
            this.ValidateProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexDocumentEntity"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public PridanexDocumentEntity(Guid id)
            : this()
        {
            // Replaces the generated ID through SetProperty, so the instance starts marked as
            // changed.
            this.ID = id;
        }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>The comment.</value>
        public string Comment
        {
            get 
            {
                return this._comment;
            }

            set
            {
                this.SetProperty(ref this._comment, value);
            }
        }

        /// <summary>
        /// Gets or sets the last creation date
        /// </summary>
        /// <value>The creation date.</value>
        public DateTime? CreationDate
        {
            get 
            {
                return this._creationDate;
            }

            set
            {
                this.SetProperty(ref this._creationDate, value);
            }
        }

        /// <summary>
        /// Gets the document
        /// </summary>
        [IgnoreDataMember]
        public object Document
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the type of the document.
        /// </summary>
        /// <value>The type of the document.</value>
        public string DocumentType
        {
            get 
            {
                return this._documentType;
            }

            set
            {
                // Validation runs only on an actual change, so reassigning the same text raises no
                // ErrorsChanged.
                if (this.SetProperty(ref this._documentType, value))
                {
                    this.Validate("DocumentType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of document in a readable format
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get 
            {
                return this._name;
            }

            set
            {
                if (this.SetProperty(ref this._name, value))
                {
                    this.Validate("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ID of the profile
        /// </summary>
        /// <value>The ID of the profile.</value>
        public Guid ProfileID
        {
            get 
            {
                return this._profileID;
            }

            set
            {
                // Not validated; Guid.Empty is accepted.
                this.SetProperty(ref this._profileID, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the serialized document.
        /// </summary>
        /// <value>The serialized document.</value>
        public byte[] SerializedDocument
        {
            get
            {
                return this._serializedDocument;
            }

            set
            {
                // SetProperty compares arrays by reference: a new array with the same bytes counts
                // as a change and is revalidated, while bytes changed inside the current array are
                // not seen.
                if (this.SetProperty(ref this._serializedDocument, value))
                {
                    this.Validate("SerializedDocument");
                }
            }
        }

        /// <summary>
        /// Gets or sets the serialized thumbnail.
        /// </summary>
        /// <value>The serialized thumbnail.</value>
        public byte[] SerializedThumbnail
        {
            get
            {
                return this._serializedThumbnail;
            }

            private set
            {
                // Writes the field directly, so no PropertyChanged is raised and HasChanged is
                // left as it was.
                this._serializedThumbnail = value;
            }
        }

        /// <summary>
        /// Gets or sets the thumbnail
        /// </summary>
        [IgnoreDataMember]
        public BitmapSource Thumbnail
        {
            get 
            {
                return this._thumbnail;
            }

            set
            {
                // Thumbnail and SerializedThumbnail are stored separately; nothing in this class
                // converts one into the other.
                this.SetProperty(ref this._thumbnail, value);
            }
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
            return SerializationHelper.Deserialize<PridanexDocumentEntity>(serialized);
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
        public override bool IsValid()
        {
            // Mirrors the three Validate checks, read through the properties: non-blank Name and
            // DocumentType and a non-empty SerializedDocument, on top of the base rules.
            return base.IsValid() && (!string.IsNullOrWhiteSpace(this.Name)) && (!string.IsNullOrWhiteSpace(this.DocumentType)) && ((this.SerializedDocument != null) && (this.SerializedDocument.Length != 0));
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

            // Any other name ends with an empty list, which clears its entry and still raises
            // ErrorsChanged.
            if (memberName.Equals("Name"))
            {
                if (string.IsNullOrWhiteSpace(this._name))
                {
                    errors.Add(Resources.PridanexDocumentEntity_Name_Empty_Message);
                }
            }
            else if (memberName.Equals("SerializedDocument"))
            {
                // A null array and a zero-length array both count as missing.
                if ((this._serializedDocument == null) || (this._serializedDocument.Length == 0))
                {
                    errors.Add(Resources.PridanexDocumentEntity_Document_Empty_Message);
                }
            }
            else if (memberName.Equals("DocumentType"))
            {
                if (string.IsNullOrWhiteSpace(this._documentType))
                {
                    errors.Add(Resources.PridanexDocumentEntity_DocumentType_Empty_Message);
                }
            }

            // Stored before the event so handlers calling GetErrors see the new state.
            this.SetErrors(memberName, errors);
            this.RaiseErrorsChanged(memberName);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        private void ValidateProperties()
        {
            // Each check is independent, so the order only sets the order of the ErrorsChanged
            // events.
            this.Validate("Name");
            this.Validate("SerializedDocument");
            this.Validate("DocumentType");
        }
    }
}
