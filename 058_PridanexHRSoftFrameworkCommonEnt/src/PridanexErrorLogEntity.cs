namespace Pridanex.HRSoft.Framework.Common.Entities
{
    using System;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
    using Pridanex.HRSoft.Framework.Common.Utils;
    using System.Runtime.Serialization;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Entity for Error log Entry
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexErrorLogEntity))]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose needs to implemented in parent class.")]
    public class PridanexErrorLogEntity : BaseEntity, IPridanexErrorLogEntity
    {
        /// <summary>
        /// Error information structure
        /// </summary>
        private PridanexFwErrorNumber _error;

        /// <summary>
        /// Disappearance Time of error
        /// </summary>
        private DateTime? _errorDisappearedTime;

        /// <summary>
        /// Error message
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// The error name;
        /// </summary>
        private FwErrorName _errorName;

        /// <summary>
        /// Severity of error
        /// </summary>
        private PridanexErrorSeverity _errorSeverity;

        /// <summary>
        /// Source type that throws error
        /// </summary>
        private PridanexErrorSourceType _errorSource;

        /// <summary>
        /// Belongs to active error
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Flag indicating that the error is confirmed by user
        /// </summary>
        private bool _isConfirmed;

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexErrorLogEntity" /> class.
        /// </summary>
        public PridanexErrorLogEntity()
        {
            // The unchecked cast lets -1 through whatever the enum's underlying type; an unsigned
            // type wraps it to its maximum value. The value differs from the enum default of zero,
            // so SetProperty stores it and a new entry already reports HasChanged as true.
            this.Error = unchecked((PridanexFwErrorNumber)(-1));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexErrorLogEntity"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public PridanexErrorLogEntity(Guid id)
            : this()
        {
            // Runs after this(), replacing the generated ID.
            this.ID = id;
        }

        /// <summary>
        /// Gets or sets the Device id.
        /// </summary>
        /// <value>The Device id.</value>
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the Entity id.
        /// </summary>
        /// <value>The Entity id.</value>
        public Guid SourceId { get; set; }

        /// <summary>
        /// Gets or sets the error info structure
        /// </summary>
        /// <value>The error.</value>
        public PridanexFwErrorNumber Error
        {
            get
            {
                return this._error;
            }

            set
            {
                // Enum values compare by number, so assigning an equal error number is not a
                // change.
                this.SetProperty(ref this._error, value);
            }
        }

        /// <summary>
        /// Gets or sets the error disappearance time.
        /// </summary>
        /// <value>The error disappearance time.</value>
        public DateTime? ErrorDisappearedTime
        {
            get
            {
                return this._errorDisappearedTime;
            }

            set
            {
                // Goes through SetProperty, unlike DeviceId, SourceId, ErrorId and
                // ErrorOccuredTime: those auto-properties raise no PropertyChanged and leave
                // HasChanged untouched.
                this.SetProperty(ref this._errorDisappearedTime, value);
            }
        }

        /// <summary>
        /// Gets or sets the error id.
        /// </summary>
        /// <value>The error id.</value>
        public int ErrorId { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The message.</value>
        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            set
            {
                this.SetProperty(ref this._errorMessage, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the error.
        /// </summary>
        /// <value>The name of the error.</value>
        public FwErrorName ErrorName
        {
            get
            {
                return this._errorName;
            }

            set
            {
                this.SetProperty(ref this._errorName, value);
            }
        }

        /// <summary>
        /// Gets or sets the Occurence time of error
        /// </summary>
        /// <value>The error occured time.</value>
        public DateTime? ErrorOccuredTime { get; set; }

        /// <summary>
        /// Gets or sets the severity of error
        /// </summary>
        /// <value>The error severity.</value>
        public PridanexErrorSeverity ErrorSeverity
        {
            get
            {
                return this._errorSeverity;
            }

            set
            {
                this.SetProperty(ref this._errorSeverity, value);
            }
        }

        /// <summary>
        /// Gets or sets the source type that throws error
        /// </summary>
        /// <value>The error source.</value>
        public PridanexErrorSourceType ErrorSource
        {
            get
            {
                return this._errorSource;
            }

            set
            {
                this.SetProperty(ref this._errorSource, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get
            {
                return this._isActive;
            }

            set
            {
                // IsActive and IsConfirmed are independent flags; nothing here ties one to the
                // other or to ErrorDisappearedTime.
                this.SetProperty(ref this._isActive, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is confirmed.
        /// </summary>
        /// <value><c>true</c> if this instance is confirmed; otherwise, <c>false</c>.</value>
        public bool IsConfirmed
        {
            get
            {
                return this._isConfirmed;
            }

            set
            {
                this.SetProperty(ref this._isConfirmed, value);
            }
        }

        /// <summary>
        /// Creates an instance of this type from its binary string form
        /// </summary>
        /// <param name="serialized">binary string representation of this instance</param>
        /// <returns>an desrialized instance of this object type</returns>
        public override object Deserialize(string serialized)
        {
            // This class records no validation errors of its own, so the inherited IsValid comes
            // down to a non-empty ID.
            return SerializationHelper.Deserialize<PridanexErrorLogEntity>(serialized);
        }
    }
}
