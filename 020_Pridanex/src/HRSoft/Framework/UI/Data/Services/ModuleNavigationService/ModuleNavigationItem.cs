/*
 * Describes one module entry in the navigation list: where it navigates, how it is grouped and
 * shown, and which permission hides it.
 */
using Microsoft.Practices.Prism.Mvvm;
using System;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService
{
    /// <summary>
    /// Only Title raises change notification, because only Title is rewritten after registration,
    /// on language change.
    /// </summary>
    public class ModuleNavigationItem : BindableBase
    {
        #region Public Properties

        public string Group { get; set; }

        public object Icon { get; set; }

        public string LocalizationKey { get; set; }

        /// <summary>
        /// The value NoPermission shows the entry to every user, and any other value is checked by
        /// the role manager.
        /// </summary>
        public string Permission { get; set; }

        public string RegionName { get; set; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public Type ViewModelType { get; set; }

        /// <summary>
        /// The type's Name is the navigation target within RegionName.
        /// </summary>
        public Type ViewType { get; set; }

        #endregion

        #region Fields

        private string _title;

        #endregion
    }
}
