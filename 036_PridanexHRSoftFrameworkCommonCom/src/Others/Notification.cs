using System;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.Framework.Common.Common.Others
{
    /// <summary>
    /// Immutable after construction; every value is fixed by the constructor.
    /// </summary>
    public class Notification : INotification
    {
        #region Public Constructors

        /// <summary>
        /// Creates an instance of a Notification
        /// </summary>
        /// <param name="key">The key to identify notification in the resources file</param>
        /// <param name="title">The title of the notification to show</param>
        /// <param name="message">The message of the notification to show</param>
        /// <param name="icon">An optional icon</param>
        /// <param name="occuredTime">The time at which the notification was created (optional)</param>
        public Notification(
            string key,
            string title,
            string message,
            string icon,
            DateTime occuredTime = default(DateTime))
        {
            // A fresh Guid per instance, so two notifications with identical text still have
            // distinct Ids.
            Id = Guid.NewGuid();

            Icon = icon;
            Key = key;
            Message = message;
            Title = title;

            // default(DateTime) means that no time was given, so DateTime.MinValue itself can
            // never be stored.
            if (occuredTime == default(DateTime))
            {
                // Local time, not UTC.
                OccuredTime = DateTime.Now;
            }
            else
            {
                OccuredTime = occuredTime;
            }
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The icon resource key to show
        /// </summary>
        public string Icon { get; }

        /// <summary>
        /// The id to identify this notification
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// The key to identify notification in the resources file
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// The message of the notification
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The time of the occured notification
        /// </summary>
        public DateTime OccuredTime { get; }

        /// <summary>
        /// The title of the notification
        /// </summary>
        public string Title { get; }

        #endregion Public Properties
    }
}
