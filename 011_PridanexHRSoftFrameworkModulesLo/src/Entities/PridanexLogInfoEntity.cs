/*
 * Holds the details of a problem report (company, e-mail address, firmware and software versions,
 * serial number and problem description) and checks that the required ones are filled in. Each
 * setter ignores an unchanged value; otherwise it stores the value through SetProperty and
 * re-validates that property by name. The constructor sets all six fields to empty and then
 * validates every one, so a new instance starts with errors recorded for the five required fields.
 * The e-mail address has no validation rule and, unlike the other fields, no DataMember attribute.
 * Serialize, Deserialize and Clone all go through SerializationHelper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Properties;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Entities
{
    /// <inheritdoc cref="IPridanexLogInfoEntity"/>
    [DataContract]
    [KnownType(typeof(PridanexLogInfoEntity))]
    public class PridanexLogInfoEntity : BaseEntity, IPridanexLogInfoEntity
    {
        [DataMember]
        private string _companyName;

        /// <summary>
        /// Unlike the other fields this one has no DataMember attribute, so under DataContract
        /// rules it is not part of the contract.
        /// </summary>
        private string _emailAdress;

        [DataMember]
        private string _firmwareVersion;

        [DataMember]
        private string _problemDescription;

        [DataMember]
        private string _serialNumber;

        [DataMember]
        private string _softwareVersion;

        /// <inheritdoc cref="PridanexLogInfoEntity"/>
        public PridanexLogInfoEntity()
        {
            // Empty rather than null, so the getters return empty strings on a new instance and
            // ValidateProperties below checks a defined value.
            _problemDescription = String.Empty;
            _firmwareVersion = String.Empty;
            _serialNumber = String.Empty;
            _softwareVersion = String.Empty;
            _companyName = String.Empty;
            _emailAdress = String.Empty;

            // Validate
            ValidateProperties();
        }

        ///<inheritdoc />
        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                // Strings compare by value here; returning early avoids a change notification and
                // a second validation when the same value, e.g. "SN1", is assigned twice.
                if (Equals(_companyName, value))
                    return;
                SetProperty(ref _companyName, value, nameof(CompanyName));
                Validate(nameof(CompanyName));
            }
        }

        ///<inheritdoc />
        public string EmailAdress
        {
            get { return _emailAdress; }
            set
            {
                if (Equals(_emailAdress, value))
                    return;
                SetProperty(ref _emailAdress, value, nameof(EmailAdress));
                // Validation of EmailAdress never adds an error, but it still runs so SetErrors
                // and ErrorsChanged fire for it.
                Validate(nameof(EmailAdress));
            }
        }

        ///<inheritdoc />
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                if (Equals(_firmwareVersion, value))
                    return;
                SetProperty(ref _firmwareVersion, value, nameof(FirmwareVersion));
                Validate(nameof(FirmwareVersion));
            }
        }

        ///<inheritdoc />
        public string ProblemDescription
        {
            get { return _problemDescription; }
            set
            {
                if (Equals(_problemDescription, value))
                    return;
                SetProperty(ref _problemDescription, value, nameof(ProblemDescription));
                Validate(nameof(ProblemDescription));
            }
        }

        ///<inheritdoc />
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (Equals(_serialNumber, value))
                    return;
                SetProperty(ref _serialNumber, value, nameof(SerialNumber));
                Validate(nameof(SerialNumber));
            }
        }

        ///<inheritdoc />
        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                if (Equals(_softwareVersion, value))
                    return;
                SetProperty(ref _softwareVersion, value, nameof(SoftwareVersion));
                Validate(nameof(SoftwareVersion));
            }
        }

        ///<inheritdoc />
        public override object Clone()
        {
            return SerializationHelper.Deserialize<PridanexLogInfoEntity>(
                SerializationHelper.Serialize(this));
        }

        ///<inheritdoc />
        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexLogInfoEntity>(serialized);
        }

        ///<inheritdoc />
        public override bool IsValid()
        {
            // Errors come from the constructor's full validation and from each later setter, so
            // IsValid stays false while any required field is still empty.
            return base.IsValid() && !HasErrors;
        }

        ///<inheritdoc />
        public override string Serialize()
        {
            // Same helper that Clone and Deserialize use, so Deserialize(Serialize()) yields an
            // instance of this class.
            return SerializationHelper.Serialize(this);
        }

        ///<inheritdoc />
        [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional",
            Justification = "Errors ist eine schreibbare Auflistung"
            )]
        protected override void Validate([CallerMemberName] string memberName = "")
        {
            // A blank name has no property to attach errors to, so nothing is recorded or raised.
            if (String.IsNullOrWhiteSpace(memberName))
                return;

            IList<string> errors = new List<string>();
            switch (memberName)
            {
                case nameof(FirmwareVersion):
                    // Only IsNullOrEmpty is used, so a whitespace-only value such as " " passes
                    // here, unlike the location checks in the log configuration entity.
                    if (String.IsNullOrEmpty(FirmwareVersion))
                    {
                        errors.Add(Resources.Report_FirmwareVersionIsEmptyError);
                    }
                    break;
                case nameof(SoftwareVersion):
                    if (String.IsNullOrEmpty(SoftwareVersion))
                    {
                        errors.Add(Resources.Report_SoftwareVersionIsEmptyError);
                    }
                    break;
                case nameof(SerialNumber):
                    if (String.IsNullOrEmpty(SerialNumber))
                    {
                        errors.Add(Resources.Report_SerialNumberIsEmptyError);
                    }
                    break;
                case nameof(ProblemDescription):
                    if (String.IsNullOrEmpty(ProblemDescription))
                    {
                        // A missing problem description is reported with the comments-empty
                        // message.
                        errors.Add(Resources.Report_CommentsIsEmptyError);
                    }
                    break;
                case nameof(CompanyName):
                    if (String.IsNullOrEmpty(CompanyName))
                    {
                        errors.Add(Resources.Report_CompanyNameIsEmptyError);
                    }
                    break;
                // EmailAdress has no rule; its case yields an empty list, as does any name not
                // listed.
                case nameof(EmailAdress):
                    break;
            }

            // Every non-blank name, listed or not, gets its error list set and an ErrorsChanged
            // raised.
            SetErrors(memberName, errors);
            RaiseErrorsChanged(memberName);
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument",
            Justification =
                "Es müssen PropertyNamen angegeben werden da diese nicht dieser Methode entsprechen"
            )]
        private void ValidateProperties()
        {
            // This order is the order in which ErrorsChanged fires at construction; with all
            // fields empty, five of the six calls record an error.
            Validate(nameof(CompanyName));
            Validate(nameof(ProblemDescription));
            Validate(nameof(FirmwareVersion));
            Validate(nameof(SerialNumber));
            Validate(nameof(SoftwareVersion));
            Validate(nameof(EmailAdress));
        }
    }
}
