/*
 * Holds one sidebar entry that opens a flyout, together with its icon, enabled flag and tooltip
 * texts. Most properties notify bound views through SetProperty, but IsActive is a plain
 * auto-property.
 */
namespace Pridanex.HRSoft.Framework.Modules.Rework.Model.InfoSideBar
{
    using Microsoft.Practices.Prism.Mvvm;
    using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.InfoSideBar;

    public class FlyoutInfoSidebarItem : BindableBase, IInfoSidebarItem
    {
        #region Fields

        private object _flyoutContent;

        private object _icon;

        private bool _isEnabled;

        private string _toolTip;

        private string _toolTipDescription;

        #endregion

        #region Public Properties

        /// <summary>
        /// Typed as object so any view model can be shown; callers cast it back to the concrete
        /// type they put in.
        /// </summary>
        public object FlyoutContent
        {
            get { return _flyoutContent; }

            set { SetProperty(ref _flyoutContent, value); }
        }

        public object Icon
        {
            get { return _icon; }

            set { SetProperty(ref _icon, value); }
        }

        /// <summary>
        /// IsActive raises no PropertyChanged, so a view bound to it will not refresh when it is
        /// reassigned.
        /// </summary>
        public bool IsActive { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public string ToolTip
        {
            get { return _toolTip; }

            set { SetProperty(ref _toolTip, value); }
        }

        public string ToolTipDescription
        {
            get { return _toolTipDescription; }

            set { SetProperty(ref _toolTipDescription, value); }
        }

        #endregion
    }
}
