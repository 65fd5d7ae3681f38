using System.IO;

namespace Pridanex.Utils
{
    /// <summary>
    /// Prepares the XML files of the Voidless folders (recipes, cross-link tables).
    /// </summary>
    public static class XMLUtils
    {
        /// <summary>
        /// The folder, with its closing separator, that the file names are added to.
        /// </summary>
        public static string _sFilePath;

        /// <summary>
        /// Creates the folder of the new file _sFilePath + name. The file itself is written by the
        /// first SetValue of the PridanexXmlParameter opened on it, with that parameter's root
        /// element, so it is read back under the same root.
        /// </summary>
        public static void CreateXml(string name)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_sFilePath + name));
        }
    }
}
