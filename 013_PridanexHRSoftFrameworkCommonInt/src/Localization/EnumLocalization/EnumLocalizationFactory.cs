namespace Pridanex.HRSoft.Framework.UI.Localization.EnumLocalization
{
    using System;
    using System.Collections.ObjectModel;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Services;

    /// <summary>
    /// Builds the localized choice list of an enum once; a list already in the field is left as it is.
    /// </summary>
    public static class EnumLocalizationFactory
    {
        #region Public Methods and Operators

        public static void CreateLocalizedEnumList<T>(ILocalizationService localizationService,
            IEventAggregator eventAggregator, ref ObservableCollection<EnumLocalizationViewModel<T>> collection)
        {
            if (collection != null)
            {
                return;
            }

            collection = new ObservableCollection<EnumLocalizationViewModel<T>>();
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                var item = new EnumLocalizationViewModel<T>(value, localizationService);
                eventAggregator?.Subscribe(item);
                collection.Add(item);
            }
        }

        #endregion
    }
}
