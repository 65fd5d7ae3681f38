/*
 * Supplies the buttons for a confirmation dialog. The view model passes the title, the message and
 * the Confirmation dialog type to its base. Each read of DialogButtons builds a new pair of button
 * items, with labels taken from the localization service. The first button returns true and is the
 * default; the second returns false and acts as cancel.
 */
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Contracts;
using Microsoft.Practices.Prism.Mvvm;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel
{
    public class ConfirmationDialogViewModel : BaseDialogViewModel
    {
        private readonly ILocalizationService localizationService;

        public ConfirmationDialogViewModel(string title, string message, ILocalizationService localizationService) :
            base(title, message, DialogType.Confirmation, localizationService)
        {
            this.localizationService = localizationService;
        }

        /// <summary>
        /// A new list and new items are built on every get, so each read asks the localization
        /// service for the labels again and returns different object instances.
        /// </summary>
        public override IEnumerable<IDialogButtonItem> DialogButtons
        {
            get
            {
                return new List<IDialogButtonItem>()
                {
                    new DialogButtonItem()
                    {
                        DialogResult = true,
                        IsCancel = false,
                        IsDefault = true,
                        Label = this.localizationService.GetStringByKey("YesButton")
                    },
                    new DialogButtonItem()
                    {                        
                        DialogResult = false,
                        IsCancel = true,
                        IsDefault = false,
                        Label = this.localizationService.GetStringByKey("CancelButton")
                    }
                };
            }
        }
    }

    /// <summary>
    /// Plain data holder for one dialog button. DialogButtons never assigns Command, so it stays
    /// null unless a caller sets it.
    /// </summary>
    internal class DialogButtonItem : BindableBase, IDialogButtonItem
    {
        public ICommand Command
        {
            get; set;
        }

        public bool DialogResult
        {
            get;
            set;
        }

        public bool IsCancel
        {
            get;
            set;
        }

        public bool IsDefault
        {
            get;
            set;
        }

        public string Label
        {
            get; set;
        }
    }
}
