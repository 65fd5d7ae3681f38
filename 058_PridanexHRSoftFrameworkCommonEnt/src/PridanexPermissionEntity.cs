namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using Pridanex.HRSoft.Framework.Common.Entities.Properties;
    using Pridanex.HRSoft.Framework.Common.Interfaces;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Utils;

    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Permission entity class which represents a pridanex permission.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexPermissionEntity))]
    public class PridanexPermissionEntity : BaseEntity, IPridanexPermissionEntity
    {
        #region Member Fields

        /// <summary>
        /// Backing field of the description.
        /// </summary>
        [DataMember]
        private string _description;

        /// <summary>
        /// Backing field of the has permission state.
        /// </summary>
        [DataMember]
        private bool _hasPermission;

        /// <summary>
        /// Backing field of the permission name.
        /// </summary>
        [DataMember]
        private string _permissionName;

        /// <summary>
        /// Roles the unique identifier collection
        /// </summary>
        [DataMember]
        private List<Guid> _roles;

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexPermissionEntity" /> class.
        /// </summary>
        public PridanexPermissionEntity()
        {
            // The list must be non-null because Roles, InsertRole and RemoveRole use it directly.
            this._roles = new List<Guid>();
            // At this point PermissionName is still null, so every new instance starts with the
            // empty-name error recorded.
            this.ValidateProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexPermissionEntity" /> class by a given ID.
        /// </summary>
        /// <param name="id">PridanexPermission id.</param>
        public PridanexPermissionEntity(Guid id)

            : this()
        {
            // The ID is assigned after the chained constructor has already validated the name.
            ID = id;
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Accesses the description
        /// </summary>
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                // The description is not validated. Null and empty values are stored as they are.
                SetProperty(ref this._description, value);
            }
        }

        /// <summary>
        /// Accesses the has permission
        /// </summary>
        public bool HasPermission
        {
            get
            {
                return this._hasPermission;
            }
            set
            {
                SetProperty(ref this._hasPermission, value);
            }
        }

        /// <summary>
        /// Accesses the permission name
        /// </summary>
        public string PermissionName
        {
            get
            {
                return this._permissionName;
            }
            set
            {
                // Validation runs only on a real change. A blank name is stored and recorded as an
                // error, not rejected.
                if (SetProperty(ref this._permissionName, value))
                {
                    // Validate inserted permission name.
                    this.Validate();
                }
            }
        }

        /// <summary>
        /// Access collection of roles as read only.
        /// </summary>
        public IReadOnlyList<Guid> Roles
        {
            // AsReadOnly wraps the live list, so later InsertRole and RemoveRole calls show
            // through a wrapper already handed out.
            get
            {
                // Return as read only!
                return this._roles.AsReadOnly();
            }

            // The sequence is copied, and null throws from the List constructor. Duplicates and
            // Guid.Empty are kept here, unlike in InsertRole. HasChanged is set even when the
            // contents match.
            set
            {
                // Set internal member!
                this._roles = new List<Guid>(value);

                // Mark as changed, because this is no collection so we cannot know if it was changed!
                this.HasChanged = true;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>PridanexPermissionEntity clone</returns>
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
            return SerializationHelper.Deserialize<PridanexPermissionEntity>(serialized);
        }

        /// <summary>
        /// Insert the role into collection.
        /// </summary>
        /// <param name="roleID">Role ID to be inserted.</param>
        /// <returns> Whether role ID is inserted or not. </returns>
        public bool InsertRole(Guid roleID)
        {
            // To check requested role ID is empty or not.
            if (roleID.Equals(Guid.Empty))
            {
                // Guid.Empty is treated like null and surfaces as ArgumentNullException. Any other
                // ID makes the method return true, whether or not it was already present, so it
                // never returns false.
                throw new ArgumentNullException("roleID", "Role ID must not be empty!");
            }

            // To find the requested role ID in collection.
            if (!this._roles.Contains(roleID))
            {
                // Insert requested role ID.
                this._roles.Add(roleID);
            }

            // Return insertion done successfully.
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
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// Recordset validation status.
        /// </returns>
        public override bool IsValid()
        {
            // Check whether permission name empty.
            return base.IsValid() && !string.IsNullOrWhiteSpace(this._permissionName);
        }

        /// <summary>
        /// Removes the role ID from collection.
        /// </summary>
        /// <param name="roleID">The role ID.</param>
        public void RemoveRole(Guid roleID)
        {
            // To check requested role ID is empty or not.
            if (roleID.Equals(Guid.Empty))
            {
                // Guid.Empty throws. Removing a role that is not in the list does nothing and
                // raises no error.
                throw new ArgumentNullException("roleID", "Role ID must not be emtpy!");
            }

            // Remove requested role ID in collection.
            this._roles.Remove(roleID);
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

            // Check whether permission name is changed.
            if (memberName.Equals(nameof(this.PermissionName)))
            {
                // Check whether property is null
                if (string.IsNullOrWhiteSpace(this.PermissionName))
                {
                    // This message is keyed to PermissionName only. No other member produces
                    // errors in this class.
                    validationMessages.Add(Resources.PridanexPermissionEntity_PermissionName_Empty_Message);
                }
            }

            // This runs even with an empty list, so a name that is now valid is reported like an
            // invalid one.
            SetErrors(memberName, validationMessages);

            // The event fires after the errors are stored, so handlers see the current result.
            RaiseErrorsChanged(memberName);
        }

        /// <summary>
        /// Validates all available record set properties.
        /// </summary>
        private void ValidateProperties()
        {
            // PermissionName is the only member checked here, matching the single rule in
            // Validate.
            this.Validate(nameof(this.PermissionName));
        }
    }
}
