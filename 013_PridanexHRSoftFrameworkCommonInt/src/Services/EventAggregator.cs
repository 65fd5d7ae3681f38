/*
 * Keeps a list of subscriber objects and hands each published event to those subscribers that
 * implement IEventHandler<T> for the event's type, on the thread the publisher picks. The matching
 * handlers are copied under the list's lock before any delivery starts, so subscribing or
 * unsubscribing during a delivery does not disturb it. The two UI-thread choices go through the
 * synchronization context captured when the instance is built, so it should be created on the UI
 * thread. Dispose only empties the list.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Enums;
    using Others;

    /// <summary>
    /// The <see cref="EventAggregator"/> delivers published events to every subscriber implementing <see cref="IEventHandler{T}"/>.
    /// The UI thread is the synchronization context of the thread that created the instance.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        #region Fields

        /// <summary>
        /// Subscribers are stored untyped and filtered by event type at publish time, so one object
        /// may handle several event types; every access to this list holds its lock.
        /// </summary>
        private readonly List<object> _subscribers = new List<object>();

        private readonly SynchronizationContext _uiContext;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventAggregator"/> class.
        /// </summary>
        public EventAggregator()
        {
            // Without a current context, for example on a thread-pool thread, the base
            // SynchronizationContext is used: its Send runs the delivery inline and its Post
            // queues it to the thread pool, so the UIThread choices then reach no UI thread.
            _uiContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        #endregion

        #region Public Methods and Operators

        /// <inheritdoc />
        public void Dispose()
        {
            lock (_subscribers)
            {
                _subscribers.Clear();
            }
        }

        /// <inheritdoc />
        public void Publish<T>(T eventToPublish, PublicationThread publicationThread = PublicationThread.CurrentThread)
        {
            // The handlers are fixed here, on the calling thread, so a subscriber added after this
            // call misses the event even when delivery is delayed.
            var handlers = GetHandlers<T>();

            switch (publicationThread)
            {
                case PublicationThread.NewThread:
                    // A background thread does not keep the process alive once all foreground
                    // threads have ended.
                    new Thread(() => Deliver(handlers, eventToPublish)) { IsBackground = true }.Start();
                    break;
                case PublicationThread.BackgroundThread:
                    // The task is not kept, so the publisher neither waits for it nor sees an
                    // exception a handler throws.
                    Task.Run(() => Deliver(handlers, eventToPublish));
                    break;
                case PublicationThread.UIThread:
                    // Send blocks the publisher until every handler has run on the context's
                    // thread.
                    _uiContext.Send(state => Deliver(handlers, eventToPublish), null);
                    break;
                case PublicationThread.UIThreadAsync:
                    // Post returns at once; the handlers run later on the context's thread.
                    _uiContext.Post(state => Deliver(handlers, eventToPublish), null);
                    break;
                default:
                    // CurrentThread and any other value deliver inline, so a handler's exception
                    // reaches the publisher and the remaining handlers are skipped.
                    Deliver(handlers, eventToPublish);
                    break;
            }
        }

        /// <inheritdoc />
        public Task PublishAsync<T>(T eventToPublish)
        {
            var handlers = GetHandlers<T>();
            // Unlike Publish with BackgroundThread, the task is returned, so the caller can await
            // delivery and observe a handler's exception.
            return Task.Run(() => Deliver(handlers, eventToPublish));
        }

        /// <inheritdoc />
        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                // Reference equality means an object is held at most once and gets each event
                // once, whatever its Equals says.
                if (!_subscribers.Any(s => ReferenceEquals(s, subscriber)))
                {
                    _subscribers.Add(subscriber);
                }
            }
        }

        /// <inheritdoc />
        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
            {
                // Removes by reference; an object that was never subscribed is ignored.
                _subscribers.RemoveAll(s => ReferenceEquals(s, subscriber));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handlers run in subscription order; the first one that throws stops the loop.
        /// </summary>
        private static void Deliver<T>(IEnumerable<IEventHandler<T>> handlers, T eventToPublish)
        {
            foreach (var handler in handlers)
            {
                handler.HandleEvent(eventToPublish);
            }
        }

        private List<IEventHandler<T>> GetHandlers<T>()
        {
            lock (_subscribers)
            {
                return _subscribers.OfType<IEventHandler<T>>().ToList();
            }
        }

        #endregion
    }
}
