using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using log4net;
using Microsoft.Practices.Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// Defines notification service.
    /// </summary>
    public class NotificationService : BindableBase, INotificationService
    {
        #region Members
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Modified only inside Dispatcher.Invoke so the bound view changes on the UI thread;
        /// lookups read it on the caller's thread. Both hold _postSyncRoot, so a lookup never
        /// enumerates it while it changes.
        /// </summary>
        private readonly ObservableCollection<INotification> _notifications = new ObservableCollection<INotification>();
        private readonly object _postSyncRoot = new object();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationService"/> class.
        /// </summary>
        public NotificationService()
        {
            // The view is sorted newest first by OccuredTime; the underlying collection keeps
            // insertion order.
            Notifications = CollectionViewSource.GetDefaultView(_notifications);
            Notifications.SortDescriptions.Add(new SortDescription(nameof(INotification.OccuredTime), ListSortDirection.Descending));
            // Count and HasNotification are computed, so their change notifications must be raised
            // whenever the collection changes.
            Notifications.CollectionChanged += (s, e) => {
                OnPropertyChanged(nameof(Count));
                OnPropertyChanged(nameof(HasNotification));
            };
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the number of notifications.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count => _notifications.Count;

        /// <summary>
        /// Gets a value indicating whether this instance has any notification.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has notification; otherwise, <c>false</c>.
        /// </value>
        public bool HasNotification => Convert.ToBoolean(_notifications.Count);

        /// <summary>
        /// Gets the notifications.
        /// </summary>
        /// <value>
        /// The notifications.
        /// </value>
        public ICollectionView Notifications { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Execute the command to clear all the notifications which are posted
        /// </summary>
        public void ExecuteClearNotificationsCommand()
        {
            //Have to use Dispatcher here for UI update, modification of the ObservableCollection is in another thread
            try
            {
                // Invoke blocks until the UI thread has cleared the list. Without
                // Application.Current nothing is cleared. TaskCanceledException is swallowed so a
                // shutting-down dispatcher raises no error, and the clear is then lost.
                Application.Current?.Dispatcher?.Invoke(new Action(() => { lock (_postSyncRoot) _notifications.Clear(); }));
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Get all the notifications.
        /// </summary>
        /// <returns></returns>
        public IList<INotification> GetAllNotifications()
        {
            // A copy in insertion order, not in the view's newest-first order.
            lock (_postSyncRoot)
            {
                return _notifications?.ToList();
            }
        }

        /// <summary>
        /// Get the notification with specific id.
        /// </summary>
        /// <param name="id">The notification id.</param>
        /// <returns></returns>
        public INotification GetNotificationById(Guid id)
        {
            lock (_postSyncRoot)
            {
                return _notifications?.FirstOrDefault(notificaiton => notificaiton.Id == id);
            }
        }

        /// <summary>
        /// Get the notification with specific key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public INotification GetNotificationByKey(string key)
        {
            lock (_postSyncRoot)
            {
                return _notifications?.FirstOrDefault(notification => notification.Key == key);
            }
        }

        /// <summary>
        /// Post a notification
        /// </summary>
        /// <param name="notification">The notification.</param>
        public void PostNotification(INotification notification)
        {
            if (notification == null)
            {
                return;
            }

            // A post from another thread runs on the UI thread, so only the UI thread takes the lock
            // and no thread holds it while it waits for the UI thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                try
                {
                    dispatcher.Invoke(new Action(() => PostNotification(notification)));
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                }

                return;
            }

            // Makes the key lookup and the add or replace one step, so two threads posting the
            // same key cannot both add it.
            lock (_postSyncRoot)
            {
                // At most one entry per Key. Null keys compare equal, so all null-key
                // notifications share one slot.
                var existingItem = _notifications?.FirstOrDefault(item => item.Key == notification.Key);
                if (existingItem == null)
                {
                    //Have to use Dispatcher here for UI update, modification of the ObservableCollection is in another thread
                    try
                    {
                        Application.Current?.Dispatcher?.Invoke(new Action(() => { _notifications.Add(notification); }));
                    }
                    catch (System.Threading.Tasks.TaskCanceledException)
                    {
                    }

                    return;
                }

                // Replaces only with a strictly newer notification; one with an equal or older
                // time is dropped silently. Remove and Add run in one Invoke.
                if (existingItem.OccuredTime.CompareTo(notification.OccuredTime) < 0)
                {
                    //Have to use Dispatcher here for UI update, modification of the ObservableCollection is in another thread
                    try
                    {
                        Application.Current?.Dispatcher?.Invoke(new Action(() =>
                        {
                            _notifications.Remove(existingItem);
                            _notifications.Add(notification);
                        }));
                    }
                    catch (System.Threading.Tasks.TaskCanceledException)
                    {
                    }
                }
            }

            // Logged as posted even when the notification was dropped or no dispatcher was
            // available.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Posted notification with id '{notification.Id}', title '{notification.Title}', message '{notification.Message}', occuredTime '{notification.OccuredTime}'");
            }
        }

        /// <summary>
        /// Remove the notification with specific notification
        /// </summary>
        /// <param name="id">Notification Id.</param>
        public void RemoveNotification(Guid id)
        {
            // The lookup and the removal each hold _postSyncRoot, but not as one step, so a
            // concurrent post for the same key can land between them. Logs even when nothing matched.
            var notificationToRemove = GetNotificationById(id);
            if (notificationToRemove != null)
            {
                //Have to use Dispatcher here for UI update, modification of the ObservableCollection is in another thread
                try
                {
                    Application.Current?.Dispatcher?.Invoke(new Action(() => { lock (_postSyncRoot) _notifications.Remove(notificationToRemove); }));
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Notification with Id '{id}' is removed.");
            }
        }

        /// <summary>
        /// Remove the notification with specific Key
        /// </summary>
        /// <param name="key">The notification key.</param>
        public void RemoveNotificationByKey(string key)
        {
            // Blank keys return without logging, unlike RemoveNotification, which has no such
            // guard.
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            var notificationToRemove = GetNotificationByKey(key);
            if (notificationToRemove != null)
            {
                //Have to use Dispatcher here for UI update, modification of the ObservableCollection is in another thread
                try
                {
                    Application.Current?.Dispatcher?.Invoke(new Action(() => { lock (_postSyncRoot) _notifications.Remove(notificationToRemove); }));
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Notification with key '{key}' is removed.");
            }
        } 
        #endregion
    }
}
