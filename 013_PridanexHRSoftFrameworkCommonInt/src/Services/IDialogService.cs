namespace Pridanex.HRSoft.Framework.Common.Interfaces.Services
{
    /// <summary>
    /// The <see cref="IDialogService"/> interface definition.
    /// </summary>
    public interface IDialogService
    {
        #region Public Methods and Operators

        /// <summary>
        /// Shows a confirmation dialog.
        /// </summary>
        /// <param name="titleKey">
        /// The title Key.
        /// </param>
        /// <param name="messageKey">
        /// The message Key.
        /// </param>
        /// <param name="confirmButtonTextKey">
        /// The confirm button text Key.
        /// </param>
        /// <param name="cancelButtonTextKey">
        /// The cancel button text Key.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool ShowConfirmationViewModel(
            string titleKey,
            string messageKey,
            string confirmButtonTextKey = "",
            string cancelButtonTextKey = "");

        /// <summary>
        /// The show database information view model.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool? ShowDatabaseInformationViewModel();

        /// <summary>
        /// The ShowErrorDialog.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        void ShowErrorDialog(string title, string message);

        /// <summary>
        /// Shows the <see cref="Window"/> and set the datacontext to the <see cref="viewModel"/>.
        /// </summary>
        /// <param name="viewModel">
        /// The viewModel to open in the window.
        /// </param>
        /// <param name="titleKey">
        /// The standard window title key.
        /// </param>
        void ShowModalStandardWindowViewModel(object viewModel, string titleKey);

        /// <summary>
        /// Shows a special window view.
        /// </summary>
        /// <param name="viewModel">
        /// The viewModel instance to use.
        /// </param>
        void ShowSpecialViewModel(object viewModel);

        /// <summary>
        /// The ShowSystemStatusWindow.
        /// </summary>
        void ShowSystemStatusWindow();

        /// <summary>
        /// The ShowWarningViewModel.
        /// </summary>
        /// <param name="titleKey">
        /// The title Key.
        /// </param>
        /// <param name="messageKey">
        /// The message Key.
        /// </param>
        void ShowWarningViewModel(string titleKey, string messageKey);
        #endregion
    }
}
