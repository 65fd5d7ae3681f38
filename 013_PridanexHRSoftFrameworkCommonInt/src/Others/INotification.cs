namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    using System;

    /// <summary>
    /// The <see cref="INotification"/> interface definition.
    /// </summary>
    public interface INotification
    {
        #region Public Properties

        /// <summary>
        /// Gets an icon to use.
        /// </summary>
        string Icon { get; }

        /// <summary>
        /// Gets the notifications id to identify it.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the key to identify a existing notifications type.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Gets the message to show.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Gets the occurred time.
        /// </summary>
        DateTime OccuredTime { get; }

        /// <summary>
        /// Gets the title to show.
        /// </summary>
        string Title { get; }

        #endregion
    }
}
