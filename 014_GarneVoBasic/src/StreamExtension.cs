using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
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
            var bf = new BinaryFormatter();
            bf.Serialize(stream, o);
        }

        /// <summary>
        /// Deserialisierung; only T and the types its serialized fields hold are read, any other type in the stream is refused
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static T Deserialize<T>(this Stream stream)
        {
            var bf = new BinaryFormatter { Binder = new TypeListBinder(typeof(T)) };
            return (T)bf.Deserialize(stream);
        }

        /// <summary>
        /// Binds only the given type, its generic arguments, array elements and the types of its serialized fields
        /// </summary>
        private class TypeListBinder : SerializationBinder
        {
            private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

            public TypeListBinder(Type type)
            {
                Add(type);
            }

            private void Add(Type type)
            {
                if (type == null || type.FullName == null || _types.ContainsKey(type.FullName))
                    return;
                _types.Add(type.FullName, type);
                Add(type.GetElementType());
                if (type.IsGenericType)
                    foreach (var argument in type.GetGenericArguments())
                        Add(argument);
                for (var t = type; t != null; t = t.BaseType)
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsNotSerialized)
                            Add(field.FieldType);
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type;
                if (_types.TryGetValue(typeName, out type))
                    return type;
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }

        /// <summary>
        /// MemoryStream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static MemoryStream FromStream(Stream stream)
        {
            var sr = new MemoryStream();
            var data = new byte[1024];
            int read;
            do
            {

                read = stream.Read(data, 0, data.Length);
                sr.Write(data, 0, read);
            } while (read > 0);
            sr.Flush();
            sr.Seek(0, SeekOrigin.Begin);
            return sr;
        }
    }
}
