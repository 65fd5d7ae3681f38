using System.Xml;

namespace DorviTro.Core
{
    /// <summary>
    /// An object configured from an XML section of the application's configuration.
    /// </summary>
    public interface IConfigurable
    {
        void Load(XmlNode node);
    }
}
