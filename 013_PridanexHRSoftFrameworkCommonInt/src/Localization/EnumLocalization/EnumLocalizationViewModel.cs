namespace Pridanex.HRSoft.Framework.UI.Localization.EnumLocalization
{
    using System;
    using System.ComponentModel;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

    /// <summary>
    /// One enum member for a choice list: the member as <see cref="Content"/> and its text, looked up under the member's name.
    /// The text is read again when the application language changes.
    /// </summary>
    /// <typeparam name="T">The enum type.</typeparam>
    public class EnumLocalizationViewModel<T> : INotifyPropertyChanged, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        #region Fields

        private readonly ILocalizationService _localizationService;

        #endregion

        #region Constructors and Destructors

        public EnumLocalizationViewModel(T content, ILocalizationService localizationService)
        {
            Content = content;
            _localizationService = localizationService;
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        public T Content { get; }

        public string LocalizedText => _localizationService?.GetStringByKey(Enum.GetName(typeof(T), Content));

        #endregion

        #region Public Methods and Operators

        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LocalizedText)));
        }

        #endregion
    }
}
