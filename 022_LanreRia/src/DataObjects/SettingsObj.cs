/*
 * Carries one set of settings for a profile as a data contract: a ProfilId, a SettingCode and
 * twelve string slots, Setting0 to Setting11, whose meaning this class does not fix.
 */
namespace LanreRia.DataObjects
{
    using System.Runtime.Serialization;
    using LanreRia;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [DataContract]
    public class SettingsObj
    {
        [DataMember]
        public uint ProfilId { get; set; }

        [DataMember]
        public string SettingCode { get; set; }

        /// <summary>
        /// Every slot is a plain string and starts as null.
        /// </summary>
        [DataMember]
        public string Setting0 { get; set; }

        [DataMember]
        public string Setting1 { get; set; }

        [DataMember]
        public string Setting2 { get; set; }

        [DataMember]
        public string Setting3 { get; set; }

        [DataMember]
        public string Setting4 { get; set; }

        [DataMember]
        public string Setting5 { get; set; }

        [DataMember]
        public string Setting6 { get; set; }

        [DataMember]
        public string Setting7 { get; set; }

        [DataMember]
        public string Setting8 { get; set; }

        [DataMember]
        public string Setting9 { get; set; }

        [DataMember]
        public string Setting10 { get; set; }

        [DataMember]
        public string Setting11 { get; set; }


    }
}
