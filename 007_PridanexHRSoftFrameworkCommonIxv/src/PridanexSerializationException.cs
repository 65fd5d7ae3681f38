using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// Error for serialization failures. The constructors only forward to PridanexBaseException, and
    /// only the three-argument one sets LocalizationKey.
    /// </summary>
    public class PridanexSerializationException : PridanexBaseException
    {
        public PridanexSerializationException()
        {
        }

        public PridanexSerializationException(string message) : base(message)
        {
        }

        public PridanexSerializationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public PridanexSerializationException(string message, Exception innerException, string localizationKey) : base(
            message, innerException, localizationKey)
        {
        }

        protected PridanexSerializationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
