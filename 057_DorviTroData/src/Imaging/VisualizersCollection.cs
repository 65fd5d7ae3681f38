/*
 * Keeps visualizers keyed by their Name and passes on their property notifications as its own.
 * Every insert, replace or removal subscribes or unsubscribes the collection from the item's
 * PropertyChanged and PropertyChanging events. Each of these changes also raises PropertyChanged
 * with that item's name, and clearing raises it with an empty name. Item notifications are raised
 * again with the collection as sender, so a listener on the collection hears about changes inside
 * any member.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace DorviTro.Data.Imaging {
    public class VisualizersCollection : KeyedCollection<string, IBaseVisualizer>,
                                         INotifyPropertyChanged,
                                         INotifyPropertyChanging {
        #region Event-related code
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises an item's change again with this collection as the sender, keeping the item's own
        /// event arguments.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            OnChanged(e);
        }
        /// <summary>
        /// Обработчик события OnChanged.
        /// </summary>
        /// <param name="e">Аргументы события.</param>
        private void OnChanged(PropertyChangedEventArgs e) {
            PropertyChangedEventHandler eh = PropertyChanged;
            if(eh != null) {
                eh(this, e);
            }
        }

        /// <summary>
        /// Обработчик события OnChanged.
        /// </summary>
        /// <param name="changes">Свойство, которое изменилось.</param>
        private void OnChanged(string changes) {
            // Changes to the collection itself arrive here, with the affected visualizer's name
            // used as the property name.
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(changes);
            PropertyChangedEventHandler eh = PropertyChanged;
            if(eh != null) {
                eh(this, e);
            }
        }
        #endregion

        #region INotifyPropertyChanging implementation
        public event PropertyChangingEventHandler PropertyChanging;
        private void item_PropertyChanging(object sender, PropertyChangingEventArgs e) {
            OnChanging(e);
        }

        /// <summary>
        /// Обработчик события OnChanging.
        /// </summary>
        /// <param name="e">Аргументы события.</param>
        private void OnChanging(PropertyChangingEventArgs e) {
            PropertyChangingEventHandler eh = PropertyChanging;
            if(eh != null) {
                eh(this, e);
            }
        }

        /// <summary>
        /// Обработчик события OnChanging.
        /// </summary>
        /// <param name="changes">Свойство, которое изменилось.</param>
        private void OnChanging(string changes) {
            PropertyChangingEventArgs e = new PropertyChangingEventArgs(changes);
            PropertyChangingEventHandler eh = PropertyChanging;
            if(eh != null) {
                eh(this, e);
            }
        }
        #endregion

        #region Protected methods
        protected override string GetKeyForItem(IBaseVisualizer item) {
            // The key is read when the item is inserted, so lookups use the Name the item had at
            // that moment.
            return item.Name;
        }

        protected override void ClearItems() {
            // Handlers are detached while the items are still present, because after
            // base.ClearItems there is nothing left to walk; removing a new delegate matches the
            // one added in InsertItem.
            foreach(IBaseVisualizer c in this) {
                c.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                c.PropertyChanging -= new PropertyChangingEventHandler(item_PropertyChanging);
            }
            base.ClearItems();
            // A single notification with an empty name covers the whole clear, rather than one per
            // item.
            OnChanged(string.Empty);
        }

        protected override void InsertItem(int index, IBaseVisualizer item) {
            // base.InsertItem runs first, so a duplicate Name throws before any notification or
            // subscription happens.
            base.InsertItem(index, item);
            OnChanged(item.Name);
            item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
            item.PropertyChanging += new PropertyChangingEventHandler(item_PropertyChanging);
        }

        protected override void RemoveItem(int index) {
            // The item is fetched before removal because afterwards the index no longer refers to
            // it.
            IBaseVisualizer c = this[index];
            base.RemoveItem(index);
            c.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            c.PropertyChanging -= new PropertyChangingEventHandler(item_PropertyChanging);
            OnChanged(c.Name);
        }

        protected override void SetItem(int index, IBaseVisualizer item) {
            IBaseVisualizer old = this[index];
            // If the new item's key clashes with an existing one, base.SetItem throws and the old
            // item keeps its handlers.
            base.SetItem(index, item);
            old.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            old.PropertyChanging -= new PropertyChangingEventHandler(item_PropertyChanging);
            OnChanged(item.Name);
            item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
            item.PropertyChanging += new PropertyChangingEventHandler(item_PropertyChanging);
        }
        #endregion
    }
}
