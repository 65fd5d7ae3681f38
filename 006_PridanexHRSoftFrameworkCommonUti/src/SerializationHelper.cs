/*
 * Turns objects into XML strings with DataContractSerializer and back, using a MemoryStream to
 * carry the data between text and serializer. A blank string in Deserialize gives default(T), and
 * a null object in Serialize gives an empty string, so these two values map onto each other.
 */
using System.IO;
using System.Runtime.Serialization;
using log4net;

namespace Pridanex.HRSoft.Framework.Common.Utils
{
    public static class SerializationHelper
    {
        private static readonly ILog Logger =
         LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static T Deserialize<T>(string serializedObject)
        {
            if (string.IsNullOrWhiteSpace(serializedObject))
            {
                return default(T);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Deserializing an object of the type '{typeof(T)}'");
            }

            using (var stream = new MemoryStream())
            {
                // The writer encodes the text as UTF-8; the flush pushes every buffered byte into
                // the stream before it is rewound for reading.
                using (var sw = new StreamWriter(stream))
                {
                    sw.Write(serializedObject);
                    sw.Flush();

                    stream.Position = 0;

                    var serializer = new DataContractSerializer(typeof(T));
                    // The read stays inside the writer's using block because disposing the writer
                    // also closes the underlying stream.
                    return (T) serializer.ReadObject(stream);
                }
            }
        }

        public static string Serialize<T>(T objectToSerialize)
        {
            if (objectToSerialize == null)
            {
                return string.Empty;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Serializinh an object of the type '{typeof(T)}'");
            }

            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(stream, objectToSerialize);
                // Rewinds to the start so the reader gets the whole XML the serializer just wrote.
                stream.Seek(0, SeekOrigin.Begin);

                using (var sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
