/*
 * Describes one archive entry as a data contract: ids tying it to a user, profile, CSV record and
 * image, plus a tracking code, description, date, file names and an embedded DocSettings.
 */
namespace LanreRia.DataObjects
{
    using System.Runtime.Serialization;
    using System;
    using LanreRia;

    [DataContract]
    public class ArchiveObj
    {
        /// <summary>
        /// Sets IsSaved to false explicitly, so a newly built entry starts unsaved.
        /// </summary>
        public ArchiveObj()
        {
            IsSaved = false;
        }
        [DataMember]
        public bool IsSaved {get; set; }

        [DataMember]
        public uint ArchivId { get; set; }

        [DataMember]
        public uint UserId { get; set; }

        [DataMember]
        public uint ProfilId { get; set; }

        [DataMember]
        public uint CsvId { get; set; }

        [DataMember]
        public uint ImageId { get; set; }

        [DataMember]
        public uint TimeSpan { get; set; }

        [DataMember]
        public string TrackingCode { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DateTime ArchivDate { get; set; }
        
        [DataMember]
        public string ProfilCsvFile { get; set; }

        [DataMember]
        public string ImageFileName { get; set; }

        [DataMember]
        public DocSettings DocSetting { get; set; }

    }
}
