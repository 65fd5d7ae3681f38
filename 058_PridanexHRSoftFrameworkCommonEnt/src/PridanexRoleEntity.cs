/*
 * Holds a role name and a list of permission entities, and keeps both sides of each link in step:
 * adding or removing a permission also calls back into the permission with this role's ID.
 * RoleName is validated on every assignment and once at construction, with errors fed through
 * SetErrors and RaiseErrorsChanged; IsValid applies its own emptiness check. The permission list
 * is handed out only as a read-only view. Changes go through the setter, InsertPermission or
 * RemovePermission, and each of these marks HasChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Entities.Properties;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Utils;

namespace Pridanex.HRSoft.Framework.Common.Entities
{
    [DataContract]
    [KnownType(typeof(PridanexRoleEntity))]
    [KnownType(typeof(PridanexPermissionEntity))]
    public class PridanexRoleEntity : BaseEntity, IPridanexRoleEntity
    {
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Fields
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        [DataMember]
        private List<IPridanexPermissionEntity> _permissions;

        [DataMember]
        private string _roleName;

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Properties
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        public IReadOnlyList<IPridanexPermissionEntity> Permissions
        {
            // AsReadOnly wraps the live list rather than copying it, so a caller holding the view
            // sees later inserts and removals.
            get => _permissions.AsReadOnly();
            set
            {
                // Copies the incoming sequence into a new list, so later changes to the caller's
                // collection do not reach this entity; a null value throws from the List
                // constructor. HasChanged is set directly, with no property-changed notification.
                _permissions = new List<IPridanexPermissionEntity>(value);
                HasChanged = true;
            }
        }

        public string RoleName
        {
            get => _roleName;
            set
            {
                SetProperty(ref _roleName, value, nameof(RoleName));
                // Validate runs after every assignment, even when the value is unchanged.
                Validate(nameof(RoleName));
            }
        }

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Constructor(s)
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        public PridanexRoleEntity()
        {
            // The list must exist before ValidateProperties and any insert run. A fresh role has
            // no name, so it starts with a RoleName error already recorded.
            _permissions = new List<IPridanexPermissionEntity>();
            ValidateProperties();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so validation runs while the ID still has its
        /// earlier value, and the ID is set afterwards.
        /// </summary>
        public PridanexRoleEntity(Guid id) : this()
        {
            ID = id;
        }

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Methods
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        public override object Clone()
        {
            return Deserialize(Serialize());
        }

        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexRoleEntity>(serialized);
        }

        public bool InsertPermission(IPridanexPermissionEntity permission)
        {
            if (permission == null)
                return false;

            // The permission is told about this role before the list is checked, so it receives
            // the role ID on both the add path and the replace path.
            permission.InsertRole(ID);

            // Matching is by ID, not by reference. With [A(id1)], inserting B(id1) replaces A at
            // index 0, while inserting C(id2) appends, giving [B, C]. Both paths set HasChanged
            // and return true.
            if (_permissions.FirstOrDefault(p => p.ID.Equals(permission.ID)) == null)
            {
                _permissions.Add(permission);
            }
            else
            {
                var index = _permissions.FindIndex(p => p.ID.Equals(permission.ID));

                if (index < 0)
                    return false;

                _permissions[index] = permission;
            }

            HasChanged = true;
            return true;
        }

        public override bool IsValid()
        {
            return base.IsValid() && !string.IsNullOrWhiteSpace(RoleName);
        }

        public void RemovePermission(Guid permissionID)
        {
            // An unknown ID leaves the list and HasChanged untouched.
            var index = _permissions.FindIndex(p => p.ID.Equals(permissionID));
            if (index < 0)
                return;

            // The permission drops this role before it leaves the list, so the link is removed on
            // both sides.
            _permissions[index].RemoveRole(ID);
            _permissions.RemoveAt(index);
            HasChanged = true;
        }

        public override string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        protected override void Validate([CallerMemberName] string memberName = "")
        {
            // With a blank member name, nothing is recorded and no event is raised.
            if (string.IsNullOrWhiteSpace(memberName))
                return;

            IList<string> errorsToAdd = new List<string>();

            // Only RoleName has a rule here, and it treats null or empty as an error, while
            // IsValid uses IsNullOrWhiteSpace. Any other member name ends with an empty error list
            // passed to SetErrors.
            if (memberName.Equals(nameof(RoleName)))
            {
                if (string.IsNullOrEmpty(_roleName))
                    errorsToAdd.Add(Resources.PridanexRoleEntity_RoleName_Empty_Message);
            }

            SetErrors(memberName, errorsToAdd);
            RaiseErrorsChanged(memberName);
        }

        private void ValidateProperties()
        {
            Validate(nameof(RoleName));
        }

        //*********************************************************************
    }
}
