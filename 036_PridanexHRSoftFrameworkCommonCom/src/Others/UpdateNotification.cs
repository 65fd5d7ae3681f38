/*
 * Notification subclass that always uses the icon key UpdateIcon and also carries a command; the
 * key, title, message and optional time pass straight to the base constructor.
 */
using System;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.Common.Common.Others
{
    public class UpdateNotification : Notification
    {
        #region Private Fields

        private const string ICON = "UpdateIcon";

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// If occuredTime is left at its default, the base constructor uses the current local time.
        /// </summary>
        public UpdateNotification(
            string key,
            string title,
            string message,
            ICommand command,
            DateTime occuredTime = default(DateTime))
            : base(key, title, message, ICON, occuredTime)
        {
            Command = command;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Stored as given; null is accepted.
        /// </summary>
        public ICommand Command { get; }

        #endregion Public Properties
    }
}
