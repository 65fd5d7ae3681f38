using System.IO;
using System.Xml;

namespace DorviTro.Core.Utils
{
    /// <summary>
    /// An XML configuration file. Its <see cref="RootNode"/> is filled by <see cref="Load"/> and
    /// written by <see cref="Save"/>; a bound <see cref="IStorable"/> is loaded and saved with it.
    /// </summary>
    public class CfgDocument
    {
        private const string rootElementName = "Configuration";

        private readonly IStorable item;
        private XmlDocument document;
        private CfgNode rootNode;

        public CfgDocument(string fileName)
            : this(null, fileName)
        {
        }

        public CfgDocument(IStorable item, string fileName)
        {
            this.item = item;
            this.DefaultFileName = fileName;
            this.CreateEmpty();
        }

        public string DefaultFileName { get; private set; }

        public CfgNode RootNode
        {
            get { return this.rootNode; }
        }

        /// <summary>
        /// Reads the file; a missing file gives an empty document.
        /// </summary>
        public void Load()
        {
            if (File.Exists(this.DefaultFileName))
            {
                this.document = new XmlDocument();
                this.document.Load(this.DefaultFileName);
                this.rootNode = new CfgNode(this.document.DocumentElement);
            }
            else
            {
                this.CreateEmpty();
            }

            if (this.item != null)
            {
                this.item.Load(this.rootNode);
            }
        }

        public void Save()
        {
            if (this.item != null)
            {
                this.item.Save(this.rootNode);
            }

            this.document.Save(this.DefaultFileName);
        }

        private void CreateEmpty()
        {
            this.document = new XmlDocument();
            this.document.AppendChild(this.document.CreateXmlDeclaration("1.0", "utf-8", null));
            this.rootNode = new CfgNode((XmlElement)this.document.AppendChild(this.document.CreateElement(rootElementName)));
        }
    }
}
