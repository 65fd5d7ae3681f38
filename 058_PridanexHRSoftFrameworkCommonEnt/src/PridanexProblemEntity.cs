/*
 * Records a reported problem (reporter name, e-mail address, title and description) together with
 * a creation timestamp fixed when the object is built. The four text values go through
 * SetProperty, while the timestamp is readonly and exposed only through a getter. ToString turns
 * all of these, plus the ID, into a multi-line plain-text report. Deserialize rebuilds the entity
 * from SerializationHelper output.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Utils;

namespace Pridanex.HRSoft.Framework.Common.Entities
{
    /// <summary>
    /// As in the other entities, the DataMember attributes sit on the private fields, so
    /// serialization works on field values and skips the property setters.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PridanexProblemEntity))]
    public class PridanexProblemEntity : BaseEntity, IPridanexProblemEntity
    {
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Fields
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        [DataMember]
        private readonly DateTime _creationDate;

        /// <summary>
        /// The text fields start as null and no setter checks format or emptiness, so the e-mail
        /// value is stored exactly as given.
        /// </summary>
        [DataMember]
        private string _eMailAddress;

        [DataMember]
        private string _name;

        [DataMember]
        private string _problemDescription;

        [DataMember]
        private string _problemTitle;

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Properties
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        public DateTime CreationDate
        {
            // There is no setter; the value is assigned once, in the constructor.
            get { return _creationDate; }
        }

        public string EMailAddress
        {
            get => _eMailAddress;
            set => SetProperty(ref _eMailAddress, value, nameof(EMailAddress));
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value, nameof(Name));
        }

        public string ProblemDescription
        {
            get => _problemDescription;
            set => SetProperty(ref _problemDescription, value, nameof(ProblemDescription));
        }

        public string ProblemTitle
        {
            get => _problemTitle;
            set => SetProperty(ref _problemTitle, value, nameof(ProblemTitle));
        }

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Constructor(s)
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        public PridanexProblemEntity()
        {
            // Uses the local clock through DateTime.Now, so the stored time has local kind and
            // depends on the machine's time zone.
            _creationDate = DateTime.Now;
        }

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Methods
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        public override object Deserialize(string serialized)
        {
            // Returns a new PridanexProblemEntity built from the serialized text, typed as object.
            return SerializationHelper.Deserialize<PridanexProblemEntity>(serialized);
        }

        public override string ToString()
        {
            // Each AppendLine ends its line with the environment newline, so the result has seven
            // lines and a trailing newline. For example, when _name is null the fourth line reads
            // "Name: ", because string.Format writes null arguments as empty.
            var pridanexProblemEntityAsString = new StringBuilder();

            pridanexProblemEntityAsString.AppendLine(string.Format("Object Type:{0}", nameof(PridanexProblemEntity)));
            pridanexProblemEntityAsString.AppendLine(string.Format("ID: {0}", ID));
            // The F specifier prints the full date and long time pattern of the current culture,
            // so the text differs between locales.
            pridanexProblemEntityAsString.AppendLine(string.Format("Creation Date: {0:F}", _creationDate));
            pridanexProblemEntityAsString.AppendLine(string.Format("Name: {0}", _name));
            pridanexProblemEntityAsString.AppendLine(string.Format("E-Mail Address: {0}", _eMailAddress));
            pridanexProblemEntityAsString.AppendLine(string.Format("Problem: {0}", _problemTitle));
            pridanexProblemEntityAsString.AppendLine(string.Format("Problem description: {0}", _problemDescription));

            return pridanexProblemEntityAsString.ToString();
        }

        //*********************************************************************
    }
}
