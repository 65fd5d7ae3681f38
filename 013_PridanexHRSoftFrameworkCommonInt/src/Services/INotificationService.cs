namespace Pridanex.HRSoft.Framework.Common.Interfaces.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

    /// <summary>
    /// The <see cref="INotificationService"/> interface definition to subscribe and publish notifications.
    /// </summary>
    public interface INotificationService : INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether it has notifications.
        /// </summary>
        bool HasNotification { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The GetAllNotifications.
        /// </summary>
        /// <returns>The <see cref="IList{INotification}"/>.</returns>
        IList<INotification> GetAllNotifications();

        /// <summary>
        /// The GetNotificationById.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="INotification"/>.
        /// </returns>
        INotification GetNotificationById(Guid id);

        /// <summary>
        /// The GetNotificationByKey.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The <see cref="INotification"/>.
        /// </returns>
        INotification GetNotificationByKey(string key);

        /// <summary>
        /// The display notification.
        /// </summary>
        /// <param name="notification">
        /// The notification.
        /// </param>
        void PostNotification(INotification notification);

        /// <summary>
        /// The RemoveNotification.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        void RemoveNotification(Guid id);

        /// <summary>
        /// The RemoveNotificationByKey.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        void RemoveNotificationByKey(string key);

        #endregion
    }
}
