using System;
using System.Resources;

namespace LannoLix.Services
{
    /// <summary>
    /// Looks up the viewer's texts by their IDD_* key in the language of the current UI culture,
    /// which the viewer sets from its command line.
    /// </summary>
    public class StringResolverService
    {
        private static readonly Lazy<StringResolverService> MySingleton = new Lazy<StringResolverService>(() => new StringResolverService());

        private readonly ResourceManager _resources = new ResourceManager("LannoLix.Resources.Strings", typeof(StringResolverService).Assembly);

        public static StringResolverService Instance
        {
            get
            {
                return MySingleton.Value;
            }
        }

        /// <summary>
        /// An unknown key is returned as it is, so the missing text shows by its name.
        /// </summary>
        public string GetString(string key)
        {
            return _resources.GetString(key) ?? key;
        }
    }
}
