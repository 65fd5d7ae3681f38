/*
 * Hosts a StandardWindowViewModelBase content object together with a nullable Result and a
 * localized Title. The constructor subscribes the instance to the event aggregator. Each
 * application-language-changed event then re-reads Title from the localization service using
 * TitleKey, so TitleKey must be set before the first such event for the title to follow the
 * language.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow
{
    public class StandardWindowViewModel : BaseViewModel, IEventHandler<PridanexApplicationLanguageChangedEvent>, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;

        private readonly ILocalizationService _localizationService;

        private StandardWindowViewModelBase _currentContent;
        private bool _disposed;
        private string _title;

        public StandardWindowViewModel(StandardWindowViewModelBase baseViewModel, ILocalizationService localizationService,
            IEventAggregator eventAggregator)
        {
            CurrentContent = baseViewModel;
            // Result is nullable but starts as false rather than null, so reading it without any
            // assignment gives false.
            Result = false;
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
        }

        public StandardWindowViewModelBase CurrentContent
        {
            get { return _currentContent; }
            set
            {
                // Assigning content equal to the current one raises no change notification.
                if (_currentContent == value)
                    return;
                _currentContent = value;
                OnPropertyChanged(nameof(CurrentContent));
            }
        }

        public bool? Result { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public string TitleKey { get; set; }

        public void Dispose()
        {
            Dispose(true);
        }

        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            // Title keeps its directly assigned text until the first language change. If the
            // localization service is null, this sets it to null.
            Title = _localizationService?.GetStringByKey(TitleKey);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
