namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    using System.Collections;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;
    using log4net;

    /// <summary>
    /// The sync behavior which adds the synchronization support between the data list and the selected items list.
    /// </summary>
    /// <typeparam name="T">The framework element which supports the selected items.</typeparam>
    public abstract class BaseSyncSelectedItemsBehavior<T> : Behavior<T>
        where T : FrameworkElement
    {
        #region Fields
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The property category
        /// </summary>
        private const string PropertyCategory = "Customer SyncSelectedItemsBehavior Properties";

        /// <summary>
        /// The dependency property for selected items
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IList), typeof(BaseSyncSelectedItemsBehavior<T>), new FrameworkPropertyMetadata(default(IList), SelectedItemsPropertyChanged));

        #region Fields
        /// <summary>
        /// Flag indicates whether the behavior is loaded or not.
        /// </summary>
        private bool internalIsLoaded;

        /// <summary>
        /// Flag indicates whether the UI element is being updated.
        /// </summary>
        private bool isUpdatingListBox;

        /// <summary>
        /// Flag indicates whether the view model is being updated.
        /// </summary>
        private bool isUpdatingVm;

        /// <summary>
        /// Flag indicates whether the values should be updated on loaded event.
        /// </summary>
        private bool updateValuesOnLoaded;
        #endregion
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSyncSelectedItemsBehavior{T}"/> class.
        /// </summary>
        protected BaseSyncSelectedItemsBehavior()
        {
        }

        #region Properties
        /// <summary>
        /// Gets or sets the selected items. <c>var selectedItems = behavior.SelectedItems</c>.
        /// </summary>
        [Description("Gets or sets the selected items.")]
        [Category(PropertyCategory)]
        public IList SelectedItems
        {
            get
            {
                return (IList)this.GetValue(SelectedItemsProperty); //// here cast to original type reference
            }

            set
            {
                this.SetValue(SelectedItemsProperty, value);
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// Called when [attached].
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.Init();
        }

        /// <summary>
        /// Called when [detaching].
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            // remove bindings etc.
            this.SelectedItems = null;

            // remove events
            this.AssociatedObject.Loaded -= this.AssociatedObjectLoaded;
            this.AssociatedObject.Unloaded -= this.AssociatedObjectUnloaded;
        }

        private static void SelectedItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on this type, so d is always a
            // BaseSyncSelectedItemsBehavior<T>.
            var behavior = d as BaseSyncSelectedItemsBehavior<T>;
            // A collection that does not implement INotifyCollectionChanged becomes null here, so
            // it is never hooked and nothing is synchronized for it.
            var oldValue = e.OldValue as INotifyCollectionChanged;
            var newValue = e.NewValue as INotifyCollectionChanged;

            behavior.UpdateHandlers(oldValue, newValue);
        }

        #region Methods
        /// <summary>
        /// Called to associatedObjectLoaded.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The e</param>
        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            this.Init();
        }

        /// <summary>
        /// Called to associatedObjectUnloaded.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The e</param>
        private void AssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            this.Cleanup();
        }

        /// <summary>
        /// Called to cleanup behavior.
        /// </summary>
        private void Cleanup()
        {
        }

        /// <summary>
        /// Initialize the behavior.
        /// </summary>
        private void Init()
        {
            // internalIsLoaded is never reset, so this setup runs once per instance.
            if (this.internalIsLoaded)
            {
                return;
            }

            this.internalIsLoaded = true;

            // The view-model collection is the source of truth at startup, and the control is made
            // to match it.
            this.ResetSelection();

            if (!this.updateValuesOnLoaded)
            {
                return;
            }

            // Nothing can have been hooked before loading, so there is no old collection to
            // unhook.
            this.UpdateHandlers(null, this.SelectedItems as INotifyCollectionChanged);
        }

        /// <summary>
        /// Called when [list box selection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs" /> instance containing the event data.</param>
        private void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.isUpdatingListBox)
            {
                return;
            }

            if (this.SelectedItems == null)
            {
                return;
            }

            try
            {
                // Editing the view-model collection raises VMCollectionChanged, and this flag
                // makes that handler return instead of writing the same change back to the
                // control.
                this.isUpdatingVm = true;
                foreach (var item in e.RemovedItems)
                {
                    this.SelectedItems.Remove(item);
                }

                foreach (var item in e.AddedItems)
                {
                    this.SelectedItems.Add(item);
                }
            }
            finally 
            {
                this.isUpdatingVm = false;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("BaseSyncSelectedItemsBehavior:ListBoxSelectionChanged, selected items update");
            }
        }

        /// <summary>
        /// Resets the selection, so that it matches the selection of the view model.
        /// </summary>
        private void ResetSelection()
        {
            if (this.SelectedItems == null)
            {
                return;
            }

            dynamic listBox = this.AssociatedObject;

            // Clearing first makes the control hold exactly the view-model items and not a union
            // of old and new.
            listBox.SelectedItems.Clear();

            foreach (var item in this.SelectedItems)
            {
                listBox.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Updates the handlers.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private void UpdateHandlers(INotifyCollectionChanged oldValue, INotifyCollectionChanged newValue)
        {
            // AssociatedObject is typed only as FrameworkElement, so the control's SelectedItems
            // and SelectionChanged are resolved at run time; T must expose both, or a binder
            // exception is thrown here.
            dynamic listBox = this.AssociatedObject;

            if (oldValue != null)
            {
                oldValue.CollectionChanged -= this.VMCollectionChanged;

                // The explicit delegate is required because the target is dynamic and a method
                // group cannot be bound to a dynamic event; removal still matches because
                // delegates compare equal by target and method.
                listBox.SelectionChanged -= new SelectionChangedEventHandler(this.ListBoxSelectionChanged);
            }

            // Before the control is loaded, only the old handlers are removed; hooking up the new
            // collection is deferred until Init runs.
            if (!this.internalIsLoaded)
            {
                this.updateValuesOnLoaded = true;
                return;
            }

            // ResetSelection runs before the SelectionChanged handler is attached, so clearing the
            // control does not also remove items from the view-model collection.
            if (newValue != null)
            {
                //// Values updates are done in the collection changed event binding

                this.ResetSelection();

                listBox.SelectionChanged += new SelectionChangedEventHandler(this.ListBoxSelectionChanged);

                newValue.CollectionChanged += this.VMCollectionChanged;
            }
        }

        /// <summary>
        /// Called when [VM collection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void VMCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.isUpdatingVm)
            {
                return;
            }

            try
            {
                // Changing the control's selection raises SelectionChanged, and this flag keeps
                // that change from being copied back into the view-model collection.
                this.isUpdatingListBox = true;

                dynamic listBox = this.AssociatedObject;

                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    this.ResetSelection();
                }

                // OldItems is null for an Add and NewItems is null for a Remove, so each list is
                // checked separately.
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        listBox.SelectedItems.Remove(item);
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        listBox.SelectedItems.Add(item);
                    }
                }
            }
            finally
            {
                this.isUpdatingListBox = false;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("BaseSyncSelectedItemsBehavior: VMCollectionChanged, the old items are removed and new items are added.");
            }
        }
        #endregion
        #endregion
    }
}
