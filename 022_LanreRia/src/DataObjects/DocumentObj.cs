/*
 * Bundles one document as a Stream with an integer type code, a name and a description, passed as
 * a data contract; the object only holds the stream reference.
 */
namespace LanreRia.DataObjects
{
    using System.IO;
    using System.Runtime.Serialization;
    using LanreRia;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [DataContract]
    public class DocumentObj
    {
        [DataMember]
        public int DocType { get; set; }
        [DataMember]
        public Stream Document { get; set; }
        [DataMember]
        public string DocName { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
}
