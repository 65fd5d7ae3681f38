using Pridanex.Database.Client.Base;
using Pridanex.Database.Client.ComInterface;

namespace Pridanex.Database.Client
{
    /// <summary>
    /// PRIDANEX database client handling class.
    /// </summary>
    public class ZaldeTo : DBClientArchivManagerBase, IClientInterface
    {
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first accesses still
        /// create exactly one instance.
        /// </summary>
        private static readonly System.Lazy<ZaldeTo> MySingleton = new System.Lazy<ZaldeTo>(() => {return new ZaldeTo(); });

        /// <summary>
        /// Singleton member for shared access.
        /// </summary>
        public static ZaldeTo Instance
        {
            get { return MySingleton.Value; }
        }
    }
}
