namespace Pridanex.HRSoft.Framework.UI.Localization
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The <see cref="LocalizationService"/>: looks texts up in the registered resource managers, in the order of their
    /// registration, for the current UI culture.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        #region Public Methods and Operators

        /// <summary>
        /// Returns the text of the first registered resource manager that holds <paramref name="key"/>; an unknown key
        /// is returned as it is, so the missing text shows by its name.
        /// </summary>
        public string GetStringByKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            foreach (var resourceManager in _resourceManagers)
            {
                var value = resourceManager.GetString(key, CultureInfo.CurrentUICulture);
                if (value != null)
                {
                    return value;
                }
            }

            return key;
        }

        public void RegisterLocalizationManager(ResourceManager resourceManager)
        {
            if (resourceManager != null && !_resourceManagers.Contains(resourceManager))
            {
                _resourceManagers.Add(resourceManager);
            }
        }

        #endregion

        #region Fields

        private readonly List<ResourceManager> _resourceManagers = new List<ResourceManager>();

        #endregion
    }
}
