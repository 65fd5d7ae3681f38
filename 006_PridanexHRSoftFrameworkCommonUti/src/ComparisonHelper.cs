using System.IO;
using System.Runtime.Serialization;

namespace Pridanex.HRSoft.Framework.Common.Utils
{
    public static class ComparisonHelper
    {
        /// <summary>
        /// Field-wise comparison: two objects of the same type are equal when their data contract
        /// members serialize alike, so a clone made by a serialization round trip equals its
        /// original.
        /// </summary>
        public static bool IsEqual<T>(T first, T second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null || first.GetType() != second.GetType())
            {
                return false;
            }

            return Serialize(first) == Serialize(second);
        }

        private static string Serialize(object value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(value.GetType()).WriteObject(stream, value);
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
