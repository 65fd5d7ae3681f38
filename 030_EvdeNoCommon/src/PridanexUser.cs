using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using System;
using System.ComponentModel;

namespace EvdeNo.Common
{
	/// <summary>
	/// Holds the information for mapping the tablerecord to the outsideworld and reverse.
	/// </summary>
	public class PridanexUser : IPridanexUser
	{
		#region Fields

		private string _name;

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the logon.
		/// </summary>
		/// <value>
		/// The user logon name.
		/// </value>
		public string Name
		{
			get { return this._name; }
			set { 
				// Stored trimmed, so Equals, GetHashCode and HasValidData all see the trimmed
				// name. Null stays null.
				this._name = value;
				if (this._name != null)
				{
					this._name = this._name.Trim();
				}
			}
		}

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the Description.
		/// </summary>
		/// <value>
		/// The user Description.
		/// </value>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the UserGroup.
		/// </summary>
		/// <value>
		/// The UserGroup.
		/// </value>
		public PridanexUserGroupType UserGroup { get; set; }

		/// <summary>
		/// Gets or sets the dateCreate.
		/// </summary>
		/// <value>
		/// The dateCreate.
		/// </value>
		public DateTime DateCreate { get; set; }

		/// <summary>
		/// Gets or sets the appName.
		/// </summary>
		/// <value>
		/// The appName.
		/// </value>
		public string AppName { get; set; }

		/// <summary>
		/// Gets or sets user is lock.
		/// </summary>
		/// <value>
		/// Is lock?
		/// </value>
		public bool Blocked { get; set; }

		/// <summary>
		/// Gets or sets the logginCount.
		/// </summary>
		/// <value>
		/// The logginCount.
		/// </value>
		public long LogginCount { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this User is or was 
		/// logged in.
		/// </summary>
		/// <value>
		///   <c>true</c> if [logged in]; otherwise, <c>false</c>.
		/// </value>
		public bool LoggedIn { get; set; }
		
		/// <summary>
		/// Gets or sets the if true show docus.
		/// </summary>
		/// <value>
		///   <c>true</c> if docs are shown; otherwise, <c>false</c>.
		/// </value>
		public bool ShowDocs { get; set; }

		/// <summary>
		/// Gets or sets the DatelastLock.
		/// </summary>
		/// <value>
		/// The DatelastLock.
		/// </value>
		public DateTime DateLastLock { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is deprecated.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is deprecated; otherwise, <c>false</c>.
		/// </value>
		public bool Deprecated { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether auto archiving is enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if auto archiving is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool AutoArchiv { get; set; }

		/// <summary>
		/// Gets or sets the profile tree.
		/// </summary>
		/// <value>
		/// The profil tree.
		/// </value>
		public virtual IPridanexProfileTreeNode ProfilTree { get; set; }

		#endregion

		#region Override

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != GetType())
			{
				return false;
			}

			// An exact type match is required, so a subclass instance never equals an PridanexUser
			// with the same name.
			return Equals((IPridanexUser)obj);
		}

		/// <summary>
		/// Determines whether the specified <see cref="IPridanexUser" /> is equal to this instance.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="IPridanexUser" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		protected bool Equals(IPridanexUser other)
		{
			// Identity is the Name alone, compared ordinal and case-sensitive; two null names are
			// equal. other must not be null.
			return string.Equals(Name, other.Name);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode()
		{
			// Consistent with Equals, only Name feeds the hash. Name is settable, so changing it
			// while the user is a key in a hashed collection makes the entry unfindable.
			if (Name == null)
			{
				return 0;
			}
            
            return Name.GetHashCode();
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Returns null when no name is set.
			return Name;
		}

		/// <summary>
		/// The user has valid data
		/// </summary>
		/// <value>
		/// true if [has valid data]; otherwise, false.
		/// </value>
		public bool HasValidData
		{
			get { 
				// Name is trimmed on set, so a whitespace-only name is already empty here. A
				// UserGroup of Undefined is also invalid.
				bool hasValidData = !string.IsNullOrWhiteSpace(Name); 
				hasValidData = hasValidData && this.UserGroup != PridanexUserGroupType.Undefined;

				return hasValidData; 
			}
		}

		#endregion
	}
}
