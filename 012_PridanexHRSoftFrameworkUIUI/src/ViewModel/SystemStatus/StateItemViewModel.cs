/*
 * Represents one status line: a localized state name and an optional localized state value, plus
 * an icon name and an enabled flag. StateName is resolved from StateNameKey once in the
 * constructor and again on every language-change event. State is re-resolved only when StateKey is
 * non-blank; otherwise it keeps whatever was assigned directly.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.SystemStatus
{
    public class StateItemViewModel : BaseViewModel, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        private readonly IEventAggregator _eventAggregator;

        private readonly ILocalizationService _localizationService;

        private string _iconName;

        private string _state;

        private bool _stateEnabled;

        private string _stateName;

        public StateItemViewModel(string stateNameKey, ILocalizationService localizationService,
            IEventAggregator eventAggregator)
        {
            StateNameKey = stateNameKey;
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;
            // The aggregator is used without a null check, so it is required. The localization
            // service may be null, in which case the names resolve to null.
            _eventAggregator.Subscribe(this);
            StateName = _localizationService?.GetStringByKey(StateNameKey);
        }

        public string IconName
        {
            get { return _iconName; }
            set { SetProperty(ref _iconName, value); }
        }

        public string State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        public bool StateEnabled
        {
            get { return _stateEnabled; }
            set { SetProperty(ref _stateEnabled, value); }
        }

        public string StateKey { get; set; }

        public string StateName
        {
            get { return _stateName; }
            set { SetProperty(ref _stateName, value); }
        }

        public string StateNameKey { get; set; }

        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            StateName = _localizationService?.GetStringByKey(StateNameKey);

            // Without a StateKey, State stays as assigned instead of being replaced by a lookup
            // result.
            if (String.IsNullOrWhiteSpace(StateKey)) return;
            State = _localizationService?.GetStringByKey(StateKey);
        }
    }
}
