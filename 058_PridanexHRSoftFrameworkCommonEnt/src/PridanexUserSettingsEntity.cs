using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Utils;

namespace Pridanex.HRSoft.Framework.Common.Entities
{
    /// <summary>
    /// Entity holding the user specific settings
    /// </summary>
    [KnownType(typeof(PridanexUserSettingsEntity))]
    [DataContract]
    public class PridanexUserSettingsEntity : BaseEntity, IPridanexUserSettingsEntity
    {
        #region Private Fields
        /// <summary>
        /// The DataMember attributes sit on the fields rather than the properties, so serialization
        /// does not go through the validating setters.
        /// </summary>
        [DataMember]
        private string _key;

        [DataMember]
        private string _stringValue;
        
        [DataMember]
        private Guid   _userID;
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public PridanexUserSettingsEntity()
        {
            // Validating in the constructor means a new entity reports errors at once for the
            // empty key, the empty value and the empty user id.
            ValidateProperties();
        }

        /// <summary>
        /// Constructor with ID
        /// </summary>
        /// <param name="id"></param>
        public PridanexUserSettingsEntity( Guid id ) : this()
        {
            // ID is assigned after this() has run, so the constructor's validation never looks at
            // it.
            ID = id;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Key of the setting
        /// </summary>
        public string Key
        {
            get { return _key; }

            set
            {
                // Validation runs only when SetProperty reports a change, so assigning the same
                // value again raises no ErrorsChanged.
                if (SetProperty(ref _key, value))
                    Validate(nameof(Key));
            }
        }
        /// <summary>
        /// Value of the settings
        /// </summary>
        public string StringValue
        {
            get { return _stringValue; }

            set
            {
                if (SetProperty(ref _stringValue, value))
                    Validate(nameof(StringValue));
            }
        }
        
        /// <summary>
        /// The id of the user this settings entity belongs to
        /// </summary>
        public Guid UserID
        {
            get { return _userID; }
            set
            {
                if (SetProperty(ref _userID, value))
                    Validate(nameof(UserID));
            }
        }
        
        #endregion


        #region Methods
        /// <summary>
        /// Returns a clone of the PridanexUserSettingsEntity class
        /// </summary>
        /// <returns>a clone of the PridanexUserSettingsEntity class</returns>
        public override object Clone()
        {
            // Clone round-trips through Serialize and Deserialize, so a new field reaches the copy
            // only if Serialize writes it.
            return this.Deserialize(Serialize());
        }

        /// <summary>
        /// Deserializes an PridanexUserSettingsEntity
        /// </summary>
        /// <param name="serialized">the serialized PridanexUserSettingsEntity</param>
        /// <returns>an PridanexUserSettingsEntity</returns>
        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexUserSettingsEntity>(serialized);
        }

        /// <summary>
        /// Detects if the given class is equal
        /// </summary>
        /// <param name="compare">the class to be compared</param>
        /// <returns>true if both classes ar equal</returns>
        public override bool IsEqual(IBaseEntity compare)
        {
            return ComparisonHelper.IsEqual(this, compare);
        }

        /// <summary>
        /// Validates the given class
        /// </summary>
        /// <returns>true if the class is valid otherwise false</returns>
        public override bool IsValid()
        {
            // The base check comes first and short-circuits. This applies the same rules as
            // Validate: a key or value that is null, empty or only whitespace is invalid, and so
            // is Guid.Empty.
            return base.IsValid() && (!string.IsNullOrWhiteSpace(Key)) && (UserID != Guid.Empty) && (!string.IsNullOrWhiteSpace(StringValue));
        }

        /// <summary>
        /// Serializes the PridanexUserSettingsEntity
        /// </summary>
        /// <returns>Serialized PridanexUserSettingsEntity</returns>
        public override string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        /// <summary>
        /// Validates the parameter
        /// </summary>
        /// <param name="memberName">name of the parameter</param>
        protected override void Validate([CallerMemberName] string memberName = "")
        {
            // if it is empty, return
            if (string.IsNullOrWhiteSpace( memberName ))
                return;
            //
            IList<string> errorList = new List<string>();
            //
            // according to membername, validate
            if ( memberName.Equals(nameof(Key)) )
            {
                if( string.IsNullOrWhiteSpace( _key ) )
                    errorList.Add( Properties.Resources.PridanexUserSettingsEntity_Key_Empty_Message );
            }
            else if (memberName.Equals(nameof(StringValue)))
            {
                if (string.IsNullOrWhiteSpace(_stringValue))
                    errorList.Add(Properties.Resources.PridanexUserSettingsEntity_Value_Empty_Message);
            }
            else if (memberName.Equals(nameof(UserID)) && (UserID == Guid.Empty))
            {
                // Guid.Empty means no owning user.
                errorList.Add(Properties.Resources.PridanexUserSettingsEntity_UserID_Empty_Message);
            }

            // This runs even when errorList is empty, so a field that became valid is reported as
            // well.
            SetErrors(memberName, errorList);
            // The event is raised after SetErrors so that listeners read the updated errors.
            RaiseErrorsChanged(memberName);
        }

        private void ValidateProperties()
        {
            Validate(nameof(Key));
            Validate(nameof(StringValue));
            Validate(nameof(UserID));
        }
        #endregion
    }
}
