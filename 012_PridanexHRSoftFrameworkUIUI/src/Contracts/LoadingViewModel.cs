/*
 * Bindable state for a loading indicator: the message shown and the kind of action in progress,
 * both set through Prism's SetProperty change notification.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Microsoft.Practices.Prism.Mvvm;

namespace Pridanex.HRSoft.Framework.UI.UI.Contracts
{
    public class LoadingViewModel : BindableBase
    {
        #region Fields

        private PridanexActionType _actionType;
        private string loadingMessage;

        #endregion

        #region Constructor

        public LoadingViewModel()
        {
            // Starts as a device action until a caller sets another type.
            ActionType = PridanexActionType.DeviceAction;
        }

        #endregion

        #region Properties

        public PridanexActionType ActionType
        {
            get { return _actionType; }
            set { SetProperty(ref _actionType, value); }
        }

        public string LoadingMessage
        {
            get { return loadingMessage; }
            set { SetProperty(ref loadingMessage, value); }
        }

        #endregion
    }
}
