namespace Pridanex.HRSoft.Framework.Common.Interfaces.Services
{
    using System.Threading.Tasks;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

    /// <summary>
    /// The <see cref="ILoadingService"/> interface definition for the loading screen handling and visualization.
    /// </summary>
    public interface ILoadingService
    {
        #region Public Methods and Operators

        /// <summary>
        /// Hides the loading screen.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        Task HideLoadingScreenAsync();

        /// <summary>
        /// Shows the loading screen.
        /// </summary>
        /// <param name="messageKey">
        /// The message Key.
        /// </param>
        /// <param name="actionType">
        /// The <see cref="PridanexActionType"/>. 
        /// This parameter is optional and should setup the SubmitButton and the Backbutton.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        // ReSharper disable once UnusedMethodReturnValue.Global
        Task ShowLoadingScreenAsync(string messageKey = "DefaultLoadingMessage", PridanexActionType actionType = PridanexActionType.DeviceAction);
        #endregion
    }
}
