using Pridanex.HRSoft.Framework.Common.Common.Base;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base
{
    /// <summary>
    /// Base class for all OptionsViewModels
    /// Use this class to write a options option class
    /// </summary>
    public abstract class BaseOptionsViewModel : BaseViewModel
    {
        private string _optionModelDisplayName;
        /// <summary>
        /// Gets or sets the Name of the OptioModel
        /// </summary>
        public string OptionModelDisplayName
        {
            get => _optionModelDisplayName;
            // Setting through SetProperty lets bound option lists see name changes;
            // OptionModelDisplayNameKey and View are plain properties and raise no change
            // notification.
            set =>SetProperty(ref _optionModelDisplayName , value);
        }

        /// <summary>
        /// Gets or sets the localization key
        /// </summary>
        public string OptionModelDisplayNameKey { get; set; }

        private object _icon;
        /// <summary>
        /// Gets or sets the Icon of the OptionModel
        /// </summary>
        public object Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }

        /// <summary>
        /// Every Options Viewmodel has its own view. You will see it on every 
        /// Options-page when you click the Option-ListItem
        /// </summary>
        public object View { get; protected set; }

        /// <summary>
        /// Protected, since only derived option pages construct this; they are also the only ones
        /// able to assign View.
        /// </summary>
        protected BaseOptionsViewModel()
        {
        }
    }
}
