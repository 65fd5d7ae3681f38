using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// Derives straight from Exception, not PridanexBaseException, so it has no LocalizationKey and
    /// handlers catching PridanexBaseException miss it.
    /// </summary>
    [Serializable]
    public class PridanexInvalidDataException : Exception
    {
        public PridanexInvalidDataException()
        {
        }

        public PridanexInvalidDataException(string message) : base(message)
        {
        }

        public PridanexInvalidDataException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected PridanexInvalidDataException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
