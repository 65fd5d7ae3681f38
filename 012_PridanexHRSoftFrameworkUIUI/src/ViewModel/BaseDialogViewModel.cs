using System.Collections.Generic;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Contracts;
using Microsoft.Practices.Prism.Mvvm;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel
{
    /// <summary>
    /// Shared dialog base: title, message and kind, with a single OK button unless a derived
    /// dialog offers others.
    /// </summary>
    public class BaseDialogViewModel : BindableBase, IDialogViewModel
    {
        private readonly ILocalizationService _localizationService;

        public BaseDialogViewModel(string title, string message, DialogType dialogType, ILocalizationService localizationService)
        {
            Title = title;
            Message = message;
            DialogType = dialogType;
            _localizationService = localizationService;
        }

        public virtual IEnumerable<IDialogButtonItem> DialogButtons
        {
            get
            {
                return new List<IDialogButtonItem>()
                {
                    new DialogButtonItem()
                    {
                        DialogResult = true,
                        IsCancel = true,
                        IsDefault = true,
                        Label = _localizationService?.GetStringByKey("OkButton")
                    }
                };
            }
        }

        public DialogType DialogType { get; }

        public string Message { get; }

        public string Title { get; }
    }
}
