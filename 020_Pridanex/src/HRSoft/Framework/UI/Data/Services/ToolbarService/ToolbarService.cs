/*
 * Holds the toolbar items the active user may see, adding an item only when the role manager
 * grants its permission. The role manager is resolved from the Unity container, at construction
 * and again on later calls while it is still missing. On an active-user change the current items
 * are filtered by the new user's permissions and swapped in as a new collection on the dispatcher.
 * Items are identified by Name, both for duplicate checks and for removal.
 */
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using log4net;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService
{
    public class ToolbarService : BindableBase, IToolbarService, IEventHandler<PridanexActiveUserChangedEvent>
    {
        #region Constructors and Finalizers

        public ToolbarService(IUnityContainer container)
        {
            _container = container;
            // This may be null if the role manager is not yet registered; TryGetRoleManager
            // retries the resolution on later calls.
            _roleManager = container.TryResolve<IPridanexRoleManager>();
            _toolbarItems = new ObservableCollection<IToolbarItem>();
        }

        #endregion

        #region Public Properties

        public ObservableCollection<IToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
            private set { SetProperty(ref _toolbarItems, value); }
        }

        #endregion

        #region Public Methods and Operators

        public bool AddItem(IToolbarItem item)
        {
            if(item == null)
            {
                return false;
            }

            // Duplicates are judged by Name alone; an item whose name is already present counts as
            // success and is not added again.
            if(ToolbarItems.Any(i => i.Name == item.Name))
            {
                return true;
            }

            // Without a role manager nothing can be checked, so the item is refused with false and
            // can be offered again later.
            if(TryGetRoleManager() == null)
            {
                return false;
            }

            if(_roleManager.HasPermission(item.Permission))
            {
                ToolbarItems.Add(item);
                if(Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Toolbar item with name'{item.Name}' is added to the toolbar item list");
                }
            }

            // True is returned whether or not the permission check let the item in, so false means
            // only a null item or a missing role manager.
            return true;
        }

        public bool AddItems(IList<IToolbarItem> items)
        {
            if(items == null || !items.Any())
            {
                return false;
            }

            // Each item goes through AddItem; its individual results are ignored, so true only
            // means the list was non-null and non-empty.
            foreach(var i in items)
            {
                AddItem(i);
            }
            return true;
        }

        public void HandleEvent(PridanexActiveUserChangedEvent @event)
        {
            // Starts empty, so without a role manager the toolbar ends up with no items.
            IEnumerable<IToolbarItem> toolbarItems = new List<IToolbarItem>();

            if(TryGetRoleManager() != null)
            {
                // Where is deferred, so the permission checks actually run inside the dispatched
                // action when the new collection is built.
                toolbarItems = ToolbarItems.Where(item => _roleManager.HasPermission(item.Permission));
            }

            try
            {
                // BeginInvoke queues the swap without waiting, so the log line below can be
                // written before ToolbarItems changes; replacing the whole collection raises
                // PropertyChanged for ToolbarItems through the private setter.
                Application.Current.Dispatcher.BeginInvoke(
                    new System.Action(
                        () => { ToolbarItems = new ObservableCollection<IToolbarItem>(toolbarItems); }));
            }
            catch(TaskCanceledException)
            {
            }

            if(Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    $"Active is changed and the toolbar items are also updated according to the right of the current user '{@event?.ActiveUser?.UserName}'");
            }
        }

        public void RemoveAllItems()
        {
            // Clears the current collection in place instead of replacing it.
            ToolbarItems.Clear();
        }

        public void RemoveItem(string name)
        {
            if(string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            // Lookup is by Name, matching the duplicate rule in AddItem; an unknown name removes
            // nothing, and the debug line is still written.
            var item = ToolbarItems.FirstOrDefault(i => i.Name == name);

            if(item != null)
            {
                ToolbarItems.Remove(item);
            }

            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"Toolbar item with name'{name}' is removed from toobaritem list.");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps returning null and resolving again until IPridanexRoleManager is registered.
        /// </summary>
        private IPridanexRoleManager TryGetRoleManager()
        {
            if(_roleManager == null)
            {
                _roleManager = _container.TryResolve<IPridanexRoleManager>();
            }
            return _roleManager;
        }

        #endregion

        #region Fields

        private readonly IUnityContainer _container;
        private IPridanexRoleManager _roleManager;
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private ObservableCollection<IToolbarItem> _toolbarItems;

        #endregion
    }
}
