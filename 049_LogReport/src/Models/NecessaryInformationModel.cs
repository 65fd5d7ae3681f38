/*
 * Holds the text the user must enter before a zip can be saved: company name, comments, firmware
 * and software versions, and serial number. It reports missing values to WPF through
 * IDataErrorInfo. The indexer and IsValid both go through GetValidationError, which returns a
 * message for an empty or null field and null for a filled one. ShellWindowViewModel uses IsValid
 * as the save command's CanExecute, so the command stays disabled until all five fields are
 * filled.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity; 

namespace LogReport.Models
{
    public class NecessaryInformationModel : BindableBase, IDataErrorInfo
    {
        private string _firmwareVersion;
        private string _softwarewareVersion;
        private string _serialNumber;
        private string _comments;
        private string _companyName;

        /// <summary>
        /// Names checked by IsValid. Each must match a case in GetValidationError, because an
        /// unknown name makes it throw.
        /// </summary>
        private static readonly string[] _validatedProperties = new[] { "FirmwareVersion", "SoftwarewareVersion", "SerialNumber", "Comments", "CompanyName" };


        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                if (_companyName != value)
                {
                    SetProperty(ref _companyName, value);
                }
            }
        }
        public string Comments
        {
            get { return _comments; }
            set
            {
                if (_comments!=value)
	            {
                    SetProperty(ref _comments, value);
		        }
            }
        }
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                if (_firmwareVersion != value)
                {
                    SetProperty(ref _firmwareVersion, value);
                }
            }
        }

        public string SoftwarewareVersion
        {
            get { return _softwarewareVersion; }
            set
            {
                if (_softwarewareVersion != value)
                {
                    SetProperty(ref _softwarewareVersion, value);
                }
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (_serialNumber != value)
                {
                    SetProperty(ref _serialNumber, value);
                }
            }
        }

        /// <summary>
        /// IDataErrorInfo indexer: returns the message for the named property, or null when it is
        /// valid. XmlIgnore keeps it and the members below out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public string this[string columnName]
        {
            get
            {
                return GetValidationError(columnName);
            }

        }

        /// <summary>
        /// True only when every listed property has no error; the loop stops at the first error
        /// found.
        /// </summary>
        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                foreach (string value in _validatedProperties)
                {
                    if (GetValidationError(value) != null)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// A plain stored value that nothing here sets, so it is not built from the field errors.
        /// </summary>
        [XmlIgnore]
        public string Error { get; set; }
        

        /// <summary>
        /// Maps a property name to its error message, with null meaning valid. Example: with
        /// SerialNumber empty, the SerialNumber case returns the serial number message and IsValid
        /// returns false.
        /// </summary>
        private string GetValidationError(string propertyName)
        {
            string error = null;

            switch (propertyName)
            {
                case "FirmwareVersion":
                    if (string.IsNullOrEmpty(this.FirmwareVersion))
                    {
                        error = "Firmware field should be filled...";

                    }
                    break;
                case "SoftwarewareVersion":
                    if (string.IsNullOrEmpty(this.SoftwarewareVersion))
                    {
                        error = "Software field should be filled...";
                    }
                    break;

                case "SerialNumber":
                    if (string.IsNullOrEmpty(this.SerialNumber))
                    {
                        error = "Serial number field should be filled...";
                    }
                    break;
                case "Comments":
                    if (string.IsNullOrEmpty(this.Comments))
                    {
                        error = "Comments are very important, you should not leave it empty...";
                    }
                    break;

                case "CompanyName":
                    if (string.IsNullOrEmpty(this.CompanyName))
                    {
                        error = "CompanyName is very important, you should not leave it empty...";
                    }
                    break; 

                // Any name outside the five known ones throws instead of returning a message.
                default:
                    error = string.Format("Unexpected property={0} ", propertyName);
                    throw new Exception(error);
            }

            return error;
        }
    }
}
