using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Properties;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Entities
{
    /// <summary>
    /// Represents a Directory for AcTools with a Description, Location and FileFilter.
    /// </summary>
    /// <since>2.0.13</since>
    [DataContract()]
    [KnownType(typeof(PridanexDirectoryEntity))]
    public class PridanexDirectoryEntity : BaseEntity
    {
        /// <summary>
        /// The fields, not the properties, are the data members, so renaming a field changes the
        /// serialized member name.
        /// </summary>
        [DataMember()]
        private string _description;

        [DataMember()]
        private string _dirInformation;

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexDirectoryEntity" /> class.
        /// </summary>
        public PridanexDirectoryEntity()
        {
            // Initialize Values
            _description = string.Empty;
            _dirInformation = string.Empty;

            // A new entity starts with an error on DirInformation because its value is empty; it
            // stays invalid until a location is set.
            Validate(nameof(DirInformation));
        }

        /// <summary>
        /// Gets Description want to be seialized, Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return _description; }
            set { this.SetProperty(ref _description, value, nameof(Description)); }
        }

        /// <summary>
        /// Gets seilaize automatically; Gets or sets the dir information.
        /// </summary>
        /// <value>The dir information.</value>
        public string DirInformation
        {
            get { return _dirInformation; }
            set
            {
                this.SetProperty(ref _dirInformation, value, nameof(DirInformation));
                // Validates after storing, so the errors describe the current value; empty or
                // whitespace-only text adds the error.
                Validate(nameof(DirInformation));
            }
        }

        ///<inheritdoc />
        public override object Clone()
        {
            // Deep copy by a serialize/deserialize round trip; only the data members carry over.
            return SerializationHelper.Deserialize<PridanexDirectoryEntity>(SerializationHelper.Serialize(this));
        }

        ///<inheritdoc />
        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexDirectoryEntity>(serialized);
        }

        ///<inheritdoc />
        public override bool IsEqual(IBaseEntity obj)
        {
            return ComparisonHelper.IsEqual<IBaseEntity>(this, obj);
        }

        ///<inheritdoc />
        public override bool IsValid()
        {
            // Tests the stored text directly rather than the error list; whitespace-only text
            // counts as missing.
            return base.IsValid() && !string.IsNullOrWhiteSpace(_dirInformation) &&
                   !string.IsNullOrEmpty(_dirInformation);
        }

        ///<inheritdoc />
        protected override void Validate([CallerMemberName] string memberName = "")
        {
            IList<string> errors = new List<string>();
            if (memberName.Equals(nameof(DirInformation)))
            {
                if (string.IsNullOrEmpty(DirInformation) || string.IsNullOrWhiteSpace(DirInformation))
                {
                    errors.Add(Resources.Report_ErrorDirectoryEntity_DirInfomationEmptyError);
                }
            }

            // Every call records a list for the member, even an empty one; names other than
            // DirInformation always get an empty list.
            SetErrors(memberName, errors);
            RaiseErrorsChanged(memberName);
        }
    }
}
