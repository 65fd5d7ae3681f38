namespace Pridanex.HRSoft.Framework.Common.Entities
{
    #region using Directives

    using System;
    using System.Runtime.Serialization;
    using System.Text;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Utils;

    #endregion



    /// <summary>
    /// A suggestion sent by a user, holding name, e-mail address, title, description and creation
    /// time. The backing fields carry [DataMember], not the properties, so the fields are what gets
    /// serialized.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexSuggestionEntity))]
    public class PridanexSuggestionEntity : BaseEntity, IPridanexSuggestionEntity
    {

        #region Public Properties



        /// <summary>
        ///     Gets the Creation Date
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                return this._creationDate;
            }
        }
        /// <summary>
        /// Set once in the constructor from DateTime.Now, in local time. DataContract
        /// deserialization skips the constructor and fills this readonly field from the data, so a
        /// deserialized suggestion keeps its stored date.
        /// </summary>
        [DataMember]
        private readonly DateTime _creationDate;

        /// <summary>
        ///     Gets / Sets the E-Mail Address
        /// </summary>
        public string EMailAddress
        {
            get
            {
                return this._eMailAddress;
            }
            set
            {
                this.SetProperty(ref this._eMailAddress, value);
            }
        }
        [DataMember]
        private string _eMailAddress;

        /// <summary>
        ///     Gets / Sets the Name
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }
        [DataMember]
        private string _name;

        /// <summary>
        ///     Gets / Sets the Suggestion Description
        /// </summary>
        public string SuggestionDescription
        {
            get
            {
                return this._suggestionDescription;
            }
            set
            {
                this.SetProperty(ref this._suggestionDescription, value);
            }
        }
        [DataMember]
        private string _suggestionDescription;

        /// <summary>
        ///     Gets / Sets the Suggestion Titel
        /// </summary>
        public string SuggestionTitel
        {
            get
            {
                return this._suggestionTitel;
            }
            set
            {
                this.SetProperty(ref this._suggestionTitel, value);
            }
        }
        [DataMember]
        private string _suggestionTitel;

        #endregion



        #region Constructor



        /// <summary>
        ///       initializes a new instance of the <see cref="PridanexSuggestionEntity"/> class.
        /// </summary>
        public PridanexSuggestionEntity()
        {
            // DateTime creation
            this._creationDate = DateTime.Now;
        }

        #endregion



        #region Public Methods



        /// <summary>
        ///     Reinstantiates a serialized object instead of the cloned object
        /// </summary>
        ///
        /// <param name="serialized">
        ///     string containing the data of a serialized object
        /// </param>
        ///
        /// <returns>
        ///      Instance of type PridanexSuggestionEntity
        /// </returns>
        public override object Deserialize(string serialized) {

            // Deserialized PridanexSuggestionEntity
            return SerializationHelper.Deserialize<PridanexSuggestionEntity>(serialized);
        }
        
        /// <summary>
        ///     Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns> a <see cref="string" /> that represents this instance </returns>
        public override string ToString()
        {
            // Create new string
            StringBuilder description = new StringBuilder();

            // Add attributes
            description.AppendLine(string.Format("Object Type:{0}", "PridanexSuggestionEntity"));
            description.AppendLine(string.Format("ID: {0}", this.ID));
            // F is the full date and time pattern of the current culture, so this line's text
            // differs between cultures.
            description.AppendLine(string.Format("Creation Date: {0:F}", this._creationDate));
            description.AppendLine(string.Format("Name: {0}", this._name));
            description.AppendLine(string.Format("E-Mail Address: {0}", this._eMailAddress));
            description.AppendLine(string.Format("Suggestion: {0}", this._suggestionTitel));
            description.AppendLine(string.Format("Suggestion description: {0}", this._suggestionDescription));

            // Return string
            return description.ToString();
        }

        #endregion
    }
}
