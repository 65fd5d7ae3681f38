/*
 * A toolbar entry holding a name, command, icon, permission and localized title, which it
 * refreshes whenever the application language changes. It subscribes itself to the event
 * aggregator on construction and unsubscribes in its finalizer. Active and Title raise
 * property-change notifications through BindableBase, while the other members are fixed at
 * construction.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;
using Microsoft.Practices.Prism.Mvvm;
using System.Windows;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService
{
    public class ToolbarItem : BindableBase, IToolbarItem, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        #region Constructors and Finalizers

        public ToolbarItem(IEventAggregator eventAggregator,
                           ILocalizationService localizationService,
                           string name,
                           string localizationKey,
                           string icon,
                           ICommand command,
                           string permission = "")
        {
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
            _localizationKey = localizationKey;
            // Subscribing here means language-change events can reach this item as soon as it
            // exists; the key stored above is what HandleEvent uses again.
            _eventAggregator.Subscribe(this);

            Name = name;
            Command = command;
            // The icon argument is a resource key, not an image; TryFindResource returns null when
            // the key is not found, leaving the item without an icon.
            Icon = Application.Current.TryFindResource(icon);
            Title = _localizationService.GetStringByKey(_localizationKey);
            // An empty permission string is the default; whether it grants access is decided by
            // the role manager that ToolbarService asks.
            Permission = permission;
        }

        ~ToolbarItem()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Finalizing toolbar item with name '{Name}'");
            }
            // Undoes the subscription made in the constructor.
            _eventAggregator.Unsubscribe(this);
        }

        #endregion

        #region Public Properties

        public bool Active
        {
            get { return _active; }
            // SetProperty notifies bindings only when the value changes.
            set { SetProperty(ref _active, value); }
        }

        public ICommand Command { get; }

        public object Icon { get; }

        public string Name { get; }

        public string Permission { get; }

        public string Title
        {
            get { return _title; }
            private set { SetProperty(ref _title, value); }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The title is looked up again from the same key, and the private setter raises
        /// PropertyChanged so bound text updates.
        /// </summary>
        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event) => 
            Title = _localizationService.GetStringByKey(_localizationKey);

        #endregion

        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly string _localizationKey;
        private readonly ILocalizationService _localizationService;
        private bool _active;
        private string _title;
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
