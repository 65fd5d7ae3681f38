namespace Pridanex.HRSoft.Framework.Common.Interfaces.Services
{
    using System;
    using System.Threading.Tasks;

    using Enums;

    /// <summary>
    /// The <see cref="IEventAggregator"/> interface definition.
    /// </summary>
    public interface IEventAggregator : IDisposable
    {
        #region Public Methods and Operators

        /// <summary>
        /// Publishes an event to all subscribers.
        /// </summary>
        /// <typeparam name="T">The event type to publish.</typeparam>
        /// <param name="eventToPublish">The actual event data.</param>
        /// <param name="publicationThread">Defines the publication thread to place the event.</param>
        void Publish<T>(T eventToPublish, PublicationThread publicationThread = PublicationThread.CurrentThread);

        /// <summary>
        /// Publishes an event to all subscribers asynchronously.
        /// </summary>
        /// <typeparam name="T">The type of the event to publish.</typeparam>
        /// <param name="eventToPublish">The actual event data.</param>
        /// <returns>A <see cref="Task"/> to wait on for completion.</returns>
        Task PublishAsync<T>(T eventToPublish);

        /// <summary>
        /// Subscribes an instance as a handler of a certain event type.
        /// </summary>
        /// <param name="subscriber">An instance implementing <see cref="IEventHandler{T}"/>.</param>
        void Subscribe(object subscriber);

        /// <summary>
        /// Unsubscribes an instance from all subscriptions.
        /// </summary>
        /// <param name="subscriber">The instance to unsubscribe.</param>
        void Unsubscribe(object subscriber);
        #endregion
    }
}
