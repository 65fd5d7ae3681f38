/*
 * Holds one profile plus the base, description and name strings of an image and a document, which
 * ExImpManager serializes to and from XML files.
 */
using System.Xml.Serialization;
using LanreRia.DataObjects;

namespace Pridanex.Database.Client.ExIm
{
    public class ExImpObj
    {
        public ProfilDataObj ProfilData { get; set; }
        public string ImageBase { get; set; }
        public string ImageDescription { get; set; }
        public string ImageName { get; set; }
        public string DocumentBase { get; set; }
        public string DocumentDescription { get; set; }
        public string DocumentName { get; set; }
    }
}
