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
    /// Containing calibration values for the thermal radiators
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexCalibraitionEntity))]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose needs to implemented in parent class.")]
    public class PridanexCalibraitionEntity : BaseEntity, IPridanexCalibrationEntity
    {
        /// <summary>
        /// The calibration time.
        /// </summary>
        [DataMember]
        private DateTime _calibrationTime;

        /// <summary>
        /// The time the Bright Spot was set to 100 %.
        /// </summary>
        [DataMember]
        private double _gainTemperature1;

        /// <summary>
        /// The time the Bright Spot was set to 0 %.
        /// </summary>
        [DataMember]
        private double _gaintTemperature2;

        /// <summary>
        /// The heat percentage the Bright Spot was set to 100 %.
        /// </summary>
        [DataMember]
        private double _offsetTemperature1;

        /// <summary>
        /// The heat percentage the Bright Spot was set to 0 %.
        /// </summary>
        [DataMember]
        private double _offsetTemperature2;

        /// <summary>
        /// The user ID.
        /// </summary>
        [DataMember]
        private Guid _userID;

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexCalibraitionEntity"/> class.
        /// </summary>
        public PridanexCalibraitionEntity()
        {
            // Set on the field, not through SetProperty, so the timestamp alone does not mark the
            // new instance as changed. Validation then records an error for the empty UserID;
            // UserID has no public setter, so an instance built here keeps that error and fails
            // IsValid.
            this._calibrationTime = DateTime.Now;
            this.ValidateProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexCalibraitionEntity" /> class for deserialization.
        /// </summary>
        /// <param name="info">Stores all the data needed to serialize or deserialize an object.</param>
        /// <param name="context">Describes the source and destination of a given serialized stream, and provides an additional caller-defined context.</param>
        public PridanexCalibraitionEntity(SerializationInfo info, StreamingContext context)
        {
            // Throws SerializationException if the stream has no Version entry. A version below 1
            // leaves every value at its default. The base constructor has already assigned a fresh
            // ID, which nothing here replaces, and no validation runs, so no UserID error is
            // recorded.
            ushort version = info.GetUInt16("Version");
            if (version >= 1)
            {
                // Key names, including GaintTemperature2, must match the writer's names exactly.
                // Each value goes through SetProperty, so any non-default value marks the instance
                // as changed.
                this.CalibrationTime = info.GetDateTime("CalibrationTime");
                this.GainTemperature1 = info.GetDouble("GainTemperature1");
                this.GaintTemperature2 = info.GetDouble("GaintTemperature2");
                this.OffsetTemperature1 = info.GetDouble("OffsetTemperature1");
                this.OffsetTemperature2 = info.GetDouble("OffsetTemperature2");
                // GetValue returns object; the cast unboxes it and throws if the stored value is
                // not a Guid.
                this.UserID = (Guid)info.GetValue("UserID", typeof(Guid));
            }
        }

        /// <summary>
        /// Gets the calibration time.
        /// </summary>
        public DateTime CalibrationTime
        {
            get { return this._calibrationTime; }

            // Private setters: outside this class the values are read-only and come only from the
            // constructors.
            private set { this.SetProperty(ref this._calibrationTime, value); }
        }

        /// <summary>
        /// Gets the time the Bright Spot was set to 100 %.
        /// </summary>
        public double GainTemperature1
        {
            get { return this._gainTemperature1; }

            private set { this.SetProperty(ref this._gainTemperature1, value); }
        }

        /// <summary>
        /// Gets the time the Bright Spot was set to 0 %.
        /// </summary>
        public double GaintTemperature2
        {
            get { return this._gaintTemperature2; }

            private set { this.SetProperty(ref this._gaintTemperature2, value); }
        }

        /// <summary>
        /// Gets the heat percentage the Bright Spot was set to 100 %.
        /// </summary>
        public double OffsetTemperature1
        {
            get { return this._offsetTemperature1; }

            private set { this.SetProperty(ref this._offsetTemperature1, value); }
        }

        /// <summary>
        /// Gets the heat percentage the Bright Spot was set to 0 %.
        /// </summary>
        public double OffsetTemperature2
        {
            get { return this._offsetTemperature2; }

            private set { this.SetProperty(ref this._offsetTemperature2, value); }
        }

        /// <summary>
        /// Gets the user ID.
        /// </summary>
        public Guid UserID
        {
            get { return this._userID; }

            private set { this.SetProperty(ref this._userID, value); }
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
            return SerializationHelper.Deserialize<PridanexCalibraitionEntity>(serialized);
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
            // Requires a user ID on top of the base rules, matching the error Validate files under
            // UserID.
            return base.IsValid() && !this._userID.Equals(Guid.Empty);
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

            switch (memberName)
            {
                case "UserID":
                    if (this._userID == Guid.Empty)
                    {
                        errors.Add(Resources.PridanexRoleEntity_RoleName_Empty_Message);
                    }

                    break;

                default:
                    break;
            }

            this.SetErrors(memberName, errors);
            this.RaiseErrorsChanged(memberName);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        private void ValidateProperties()
        {
            // UserID is the only property validated at construction.
            this.Validate("UserID");
        }
    }
}
