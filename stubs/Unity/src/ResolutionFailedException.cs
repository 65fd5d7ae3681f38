// Stand-in for Unity 2/3's Microsoft.Practices.Unity.ResolutionFailedException.
using System;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Thrown when the container cannot build a requested type.
    /// </summary>
    public class ResolutionFailedException : Exception
    {
        public ResolutionFailedException(string typeRequested, string nameRequested, string message, Exception innerException)
            : base(message, innerException)
        {
            TypeRequested = typeRequested;
            NameRequested = nameRequested;
        }

        /// <summary>The short name of the requested type.</summary>
        public string TypeRequested { get; }

        /// <summary>The registration name requested, or null.</summary>
        public string NameRequested { get; }
    }
}
