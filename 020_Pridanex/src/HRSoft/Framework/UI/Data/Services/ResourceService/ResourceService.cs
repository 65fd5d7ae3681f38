/*
 * Merges a XAML resource dictionary, loaded from the given URI, into the running application's
 * resources and logs the URI when debug logging is on.
 */
using log4net;
using System;
using System.Windows;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService
{
    public class ResourceService : IResourceService
    {
        #region Public Methods

        public void AddResourceDictionary(Uri resourceUri)
        {
            var resourceDictionary = new ResourceDictionary
                                     {
                                         Source = resourceUri
                                     };

            // Setting Source loads the dictionary from the URI; dictionaries merged later take
            // precedence on key lookups, so the order of calls decides which duplicate key wins.
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"Resource '{resourceUri}' is added to resourceDictionary.");
            }
        }

        #endregion

        #region Static Fields

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
