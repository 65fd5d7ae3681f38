namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Utils;

    /// <summary>
    /// Base class for all Entities
    /// </summary>
    /// <remarks>Unit tests for sub classes are covered in the appropriate unit tests for this class</remarks>
    [DataContract]
    [KnownType(typeof(BaseEntity))]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose needs to implemented for derived classes")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "needed to implement INotifyPropertyChanged, INotifyDataErrorInfo")]
    public abstract class BaseEntity : IBaseEntity, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Version indicator for serialization. It may be used to indicate that reserialization is necessary
        /// </summary>
        private const ushort SERIALIZATION_VERSION = 1;

        /// <summary>
        /// Indicates that or data was changed - and therefore a refresh is necessary
        /// </summary>
        private bool _hasChanged;

        /// <summary>
        /// the unique ID of this entry
        /// </summary>
        [DataMember]
        private Guid _id;

        /// <summary>
        /// Contains property validation erros
        /// </summary>
        private Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseEntity"/> class.
        /// </summary>
        protected BaseEntity()
        {
            // A fresh Guid is assigned here so every new instance starts with a non-empty ID and
            // passes the ID part of IsValid; derived constructors that take an ID replace it
            // afterwards.
            this._id = Guid.NewGuid();
        }

        /// <summary>
        /// Occurs when validation errors in <see cref="INotifyDataErrorInfo"/>-interface have changed.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Fires when any property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets a value indicating whether this instance has changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has changed; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasChanged
        {
            get { return this._hasChanged; }
            // Plain assignment that raises no PropertyChanged. SetProperty sets the backing field
            // to true, and nothing in this class sets it back to false, so callers that track
            // saves must clear it themselves.
            set { this._hasChanged = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has errors; otherwise, <c>false</c>.
        /// </value>
        public bool HasErrors
        {
            // SetErrors drops a key whose list is null or empty, so any remaining key means at
            // least one message, unless a whole dictionary was handed to the ValidationErrors
            // setter.
            get { return this.ValidationErrors.Count > 0; }
        }

        /// <summary>
        /// Gets or sets the unique ID of this entry
        /// </summary>
        /// <value>The ID.</value>
        public virtual Guid ID
        {
            get { return this._id; }
            // Changing the ID goes through SetProperty, so it marks the entity as changed and
            // raises PropertyChanged for ID.
            set { this.SetProperty(ref this._id, value); }
        }

        /// <summary>
        /// Gets or sets the validation errors.
        /// </summary>
        /// <value>The validation errors.</value>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1819:PropertiesShouldNotReturnArrays",
            Justification = "yes it is meaned in this way")]
        protected Dictionary<string, ICollection<string>> ValidationErrors
        {
            get
            {
                // Recreated on demand so readers of this property never get null, even after the
                // setter was given null.
                if (this._validationErrors == null)
                {
                    this._validationErrors = new Dictionary<string, ICollection<string>>();
                }

                return this._validationErrors;
            }

            set { this._validationErrors = value; }
        }

        /// <summary>
        /// Creates a deep copy of an existing Business Entity
        /// </summary>
        /// <returns>Returns an deep copy of this instance</returns>
        public virtual object Clone()
        {
            return null;
        }

        /// <summary>
        /// Creates an instance of this type from its string form
        /// </summary>
        /// <param name="serialized">string representation of an instance</param>
        /// <returns>an deserialized instance of this object type</returns>
        public abstract object Deserialize(string serialized);

        /// <summary>
        ///Called when [errors changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification =
                "Operation in constructor of class has no influence to operation of this class. It needed for SetProperties")]
        protected void RaiseErrorsChanged(string propertyName)
        {
            if (this.ErrorsChanged != null)
            {
                this.ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        #region INotifyDataErrorInfo Members
        /// <summary>
        /// Gets the errors.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>
        /// The validation errors associated with the specified property, or null or an empty enumerable,
        /// if the property does not have validation errors.
        /// </returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name returns null instead of entity-level errors, which
            // INotifyDataErrorInfo allows. The collection returned is the stored one, not a copy.
            if (string.IsNullOrEmpty(propertyName) || (!this.ValidationErrors.ContainsKey(propertyName)))
            {
                return null;
            }

            return this.ValidationErrors[propertyName];
        }
        #endregion

        /// <summary>
        /// Determines whether the compared object is equal to this instance.
        /// </summary>
        /// <param name="compare">The compare object.</param>
        /// <returns>
        ///     <c>true</c> if the compared object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsEqual(IBaseEntity compare)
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
        public virtual bool IsValid()
        {
            // Base rule for all entities: a non-empty ID and no recorded validation errors.
            // Derived classes add their own checks with &&.
            return !this._id.Equals(Guid.Empty) && this.ValidationErrors.Count == 0;
        }

        /// <summary>
        /// Creates a string reresentation of this instance
        /// <remarks>Uses the serialization mechanism of .NET</remarks>
        /// </summary>
        /// <returns>binary string representation of the instance</returns>
        public virtual string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        /// <summary>
        /// Raised the OnPropertyChanged-Event and informs Binding that a propertychanged occured
        /// </summary>
        /// <param name="propertyName">Name of the property which has changed</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With CallerMemberName, a call from a property setter passes that property's name; a
            // call from a method passes the method's name, so other callers must give the name
            // explicitly.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the errors.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="errors">The errors.</param>
        protected void SetErrors(string propertyName, ICollection<string> errors)
        {
            // A null or empty list clears the entry; a non-empty one replaces any earlier list for
            // the name rather than merging. ErrorsChanged is not raised here, so callers raise it
            // after this call.
            if ((errors != null) && (errors.Count > 0))
            {
                if (this.ValidationErrors.ContainsKey(propertyName))
                {
                    this.ValidationErrors[propertyName] = errors;
                }
                else
                {
                    this.ValidationErrors.Add(propertyName, errors);
                }
            }
            else
            {
                // Dictionary.Remove on a missing key just returns false, so clearing a name that
                // never had errors is harmless.
                this.ValidationErrors.Remove(propertyName);
            }
        }

        /// <summary>
        /// Sets the property value and triggers the OnPropertyChanged event if its value has changed.
        /// </summary>
        /// <param name="field">The property reference.</param>
        /// <param name="value">The new property value.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns><c>true</c> if the property value was changed; <c>false</c> if the value remains the same and no event was triggered.</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // same sets are not taken into account
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            // Default equality compares strings by value but byte arrays and BitmapSource by
            // reference, so a new array with the same bytes still counts as a change. The field is
            // set before the event so handlers read the new value.
            field = value;
            // Writes the field, not the virtual HasChanged property, so an override of that setter
            // does not run here.
            this._hasChanged = true;
            this.OnPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Validates the specified member name. The <see cref="CallerMemberNameAttribute"/> indicates
        /// TO USE THE CALLING MEMBERNAME INSTEAD
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        protected virtual void Validate([CallerMemberName] string memberName = "")
        {
        }
    }
}
