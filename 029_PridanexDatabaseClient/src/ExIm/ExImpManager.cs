using System.IO;
using System.Xml.Serialization;

namespace Pridanex.Database.Client.ExIm
{
    /// <summary>
    /// Reads and writes ExImpObj as XML files. File and XML errors propagate to the caller.
    /// </summary>
    public static class ExImpManager
    {
        /// <summary>
        /// Try to load import file from given path and deserialize into
        /// ExImpObj object.
        /// </summary>
        /// <param name="file">Import file path.</param>
        public static ExImpObj LoadImportFile(string file)
        {
            ExImpObj importObj;
            // Deserialize throws InvalidOperationException on malformed XML or a wrong root
            // element.
            var serializer = new XmlSerializer(typeof (ExImpObj));
            // FileShare.Read lets other readers open the file at the same time.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                importObj = (ExImpObj)serializer.Deserialize(stream);
            }
            return importObj;
        }

        /// <summary>
        /// Serialize ExImpObj object to XML format and store it in a
        /// file located to the given file path.
        /// </summary>
        /// <param name="file">Export file path.</param>
        /// <param name="export">Data object to serialize.</param>
        public static void SaveExportFile(string file, ExImpObj export)
        {
            var serializer = new XmlSerializer(typeof(ExImpObj));
            // FileMode.Create truncates an existing file. FileShare.None blocks other access until
            // the write completes.
            using (Stream stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                serializer.Serialize(stream, export);
            }
        }
    }
}
