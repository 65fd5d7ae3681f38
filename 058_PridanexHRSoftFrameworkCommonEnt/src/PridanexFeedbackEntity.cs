namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Text;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Utils;

    /// <summary>
    /// Entity for the feedback module.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexFeedbackEntity))]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose needs to implemented in parent class.")]
    public class PridanexFeedbackEntity : BaseEntity, IPridanexFeedbackEntity
    {
        /// <summary>
        /// The creation date.
        /// </summary>
        [DataMember]
        private readonly DateTime _creationDate;

        /// <summary>
        /// The e-mail address.
        /// </summary>
        [DataMember]
        private string _eMailAddress;

        /// <summary>
        /// The feedback.
        /// </summary>
        [DataMember]
        private string _feedback;

        /// <summary>
        /// The name.
        /// </summary>
        [DataMember]
        private string _name;

        /// <summary>
        /// The rating.
        /// </summary>
        [DataMember]
        private short _rating;

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexFeedbackEntity"/> class.
        /// </summary>
        public PridanexFeedbackEntity()
        {
            // Set once here on a readonly field with no property setter, so no code here changes
            // it afterwards and setting it does not mark the entity as changed.
            this._creationDate = DateTime.Now;
        }

        /// <summary>
        /// Gets the creation date.
        /// </summary>
        /// <value>The creation date.</value>
        public DateTime CreationDate
        {
            get
            {
                return this._creationDate;
            }
        }

        /// <summary>
        /// Gets or sets the e-mail address.
        /// </summary>
        /// <value>The e mail address.</value>
        public string EMailAddress
        {
            get
            {
                return this._eMailAddress;
            }

            set
            {
                // Stored as given; the address format is not checked.
                this.SetProperty(ref this._eMailAddress, value);
            }
        }

        /// <summary>
        /// Gets or sets the feedback.
        /// </summary>
        /// <value>The feedback.</value>
        public string Feedback
        {
            get
            {
                return this._feedback;
            }

            set
            {
                this.SetProperty(ref this._feedback, value);
            }
        }

        /// <summary>
        /// Gets or sets the name.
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
                this.SetProperty(ref this._name, value);
            }
        }

        /// <summary>
        /// Gets or sets the rating.
        /// </summary>
        /// <value>The rating.</value>
        public short Rating
        {
            get
            {
                return this._rating;
            }

            set
            {
                // No range check: any short value from -32768 to 32767 is stored.
                this.SetProperty(ref this._rating, value);
            }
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
            return SerializationHelper.Deserialize<PridanexFeedbackEntity>(serialized);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Multi-line text, one labelled field per line, each ending with Environment.NewLine.
            // A null field shows as an empty value after its label. The output includes the name
            // and e-mail address as entered.
            StringBuilder result = new StringBuilder();

            // The type name is a literal, so a subclass still prints PridanexFeedbackEntity.
            result.AppendLine(string.Format("Object Type:{0}", "PridanexFeedbackEntity"));
            result.AppendLine(string.Format("ID: {0}", this.ID));
            // The F specifier prints the full date and long time in the current culture's pattern.
            result.AppendLine(string.Format("Creation Date: {0:F}", this._creationDate));
            result.AppendLine(string.Format("Name: {0}", this._name));
            result.AppendLine(string.Format("E-Mail Address: {0}", this._eMailAddress));
            result.AppendLine(string.Format("Feedback: {0}", this._feedback));
            result.AppendLine(string.Format("Rating: {0}", this._rating));

            return result.ToString();
        }
    }
}
