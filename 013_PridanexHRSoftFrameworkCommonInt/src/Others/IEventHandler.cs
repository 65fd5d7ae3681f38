namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    /// <summary>
    /// The <see cref="IEventHandler{T}"/> interface definition.
    /// </summary>
    /// <typeparam name="T">
    /// The type of <see cref="T"/>.
    /// </typeparam>
    // ReSharper disable once UnusedTypeParameter
    public interface IEventHandler<in T>
    {
        #region Public Methods and Operators

        /// <summary>
        /// The HandleEvent.
        /// </summary>
        /// <param name="event">
        /// The <see cref="T"/>.
        /// </param>
        // ReSharper disable once UnusedMember.Global
        void HandleEvent(T @event);

        #endregion
    }
}
