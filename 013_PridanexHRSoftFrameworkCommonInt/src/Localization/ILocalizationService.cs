namespace Pridanex.HRSoft.Framework.UI.Localization
{
    using System.Resources;

    /// <summary>
    /// The <see cref="ILocalizationService"/> interface definition: texts by key from the registered resource managers.
    /// </summary>
    public interface ILocalizationService
    {
        #region Public Methods and Operators

        /// <summary>
        /// Returns the text stored under <paramref name="key"/> for the current UI language.
        /// </summary>
        /// <param name="key">The resource key.</param>
        /// <returns>The localized text.</returns>
        string GetStringByKey(string key);

        /// <summary>
        /// Adds a resource manager (e.g. a module's Properties.Resources) to the lookup.
        /// </summary>
        /// <param name="resourceManager">The resource manager.</param>
        void RegisterLocalizationManager(ResourceManager resourceManager);

        #endregion
    }
}
