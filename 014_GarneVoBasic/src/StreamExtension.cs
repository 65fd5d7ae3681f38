/*
 * Extension helpers that write an object graph to a stream with BinaryFormatter and read it back,
 * plus a helper that copies any readable stream into a MemoryStream. SerializeTo and Deserialize
 * work as a pair: the stream must be positioned at data written by SerializeTo, and T must match
 * the stored type.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GarneVo.Basic
{
    /// <summary>
    /// StreamExtension
    /// </summary>
    public static class StreamExtension
    {
        /// <summary>
        /// Serialisierung
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o"></param>
        /// <param name="stream"></param>
        public static void SerializeTo<T>(this T o, Stream stream)
        {
            // BinaryFormatter needs the runtime type of o and its members to be marked
            // serializable, otherwise Serialize throws.
            var bf = new BinaryFormatter();
            bf.Serialize(stream, o);
        }

        /// <summary>
        /// Deserialisierung
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static T Deserialize<T>(this Stream stream)
        {
            var bf = new BinaryFormatter();
            // The cast throws InvalidCastException when the stored object is not a T.
            return (T)bf.Deserialize(stream);
        }

        /// <summary>
        /// MemoryStream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static MemoryStream FromStream(Stream stream)
        {
            // Copies in 1024-byte chunks until Read returns 0. For example, a 2500-byte source
            // might read 1024, 1024, 452 and then 0; the last zero-length write adds nothing. The
            // source is read from its current position and left open.
            var sr = new MemoryStream();
            var data = new byte[1024];
            int read;
            do
            {

                read = stream.Read(data, 0, data.Length);
                sr.Write(data, 0, read);
            } while (read > 0);
            sr.Flush();
            // Rewinds the copy so callers read it from the beginning.
            sr.Seek(0, SeekOrigin.Begin);
            return sr;
        }
    }
}
