/*
 * Holds one sidebar entry that runs a command, together with its icon, active flag and two tooltip
 * texts. Every property is stored through SetProperty, so bound views are notified whenever it
 * changes.
 */
namespace Pridanex.HRSoft.Framework.Modules.Rework.Model.InfoSideBar
{
    using System.Windows.Input;
    using Microsoft.Practices.Prism.Mvvm;
    using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.InfoSideBar;

    public class CommandInfoSidebarItem : BindableBase, IInfoSidebarItem
    {
        #region Fields

        private ICommand _command;

        private object _icon;

        private bool _isActive;

        private string _toolTip;

        private string _toolTipDescription;

        #endregion

        #region Public Properties

        public ICommand Command
        {
            get { return _command; }

            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one, so assigning the same command again sends no notification.
            set { SetProperty(ref _command, value); }
        }

        public object Icon
        {
            get { return _icon; }

            set { SetProperty(ref _icon, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }

            set { SetProperty(ref _isActive, value); }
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
