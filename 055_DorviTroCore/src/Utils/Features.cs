/*
 * Wraps named values in Feature objects and keeps them in a collection keyed by name that relays
 * change notifications. A Feature listens to its value when the value raises PropertyChanging or
 * PropertyChanged, and re-raises the same property names as its own. FeaturesCollection listens to
 * every Feature it holds and re-raises those notifications again. It also raises
 * FeatureChangedEvent for inserts, removals, replacements and bulk operations. Renaming a feature
 * passes through the collection before the feature's name field changes, so the dictionary key is
 * moved, or a duplicate name rejected, while the old key is still in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Xml.Serialization;

namespace DorviTro.Core.Utils
{
    /// <summary>
    /// Pairs a name and a description with a value of any type. Subscriptions to that value are
    /// made by the constructors that take one and are moved by the Value setter.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Feature : INotifyPropertyChanged, INotifyPropertyChanging
    {
        protected object value;
        /// <summary>
        /// Holds the name a rename is about to apply. It is set just before the Name changing
        /// notification, so the collection's handler can read it as the new key.
        /// </summary>
        protected object changedValue;
        protected string name = string.Empty;
        protected string featureDescription = string.Empty;

        public Feature(string featureName)
        {
            name = featureName;
        }

        public Feature(string featureName, object val)
        {
            name = featureName;
            value = val;
            TryAddEvents();
        }

        public Feature(string featureName, object val, string descr)
        {
            name = featureName;
            value = val;
            featureDescription = descr;
            TryAddEvents();
        }

        /// <summary>
        /// Subscribes to the current value's notifications for whichever of the two interfaces it
        /// implements. A null value matches neither test and is skipped.
        /// </summary>
        private void TryAddEvents()
        {
            if (value is INotifyPropertyChanging)
            {
                (value as INotifyPropertyChanging).PropertyChanging += new PropertyChangingEventHandler(Feature_PropertyChanging);
            }
            if (value is INotifyPropertyChanged)
            {
                (value as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(Feature_PropertyChanged);
            }
        }

        /// <summary>
        /// Unsubscribes with freshly created delegates. This works because delegates compare equal
        /// when they have the same target object and method.
        /// </summary>
        private void TryRemoveEvents()
        {
            if (value is INotifyPropertyChanging)
            {
                (value as INotifyPropertyChanging).PropertyChanging -= new PropertyChangingEventHandler(Feature_PropertyChanging);
            }
            if (value is INotifyPropertyChanged)
            {
                (value as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(Feature_PropertyChanged);
            }
        }

        /// <summary>
        /// When the value reports a Name change, its string Name is copied straight into the name
        /// field, bypassing the Name setter. The property name is then forwarded unchanged, so
        /// listeners receive the value's own property names.
        /// </summary>
        private void Feature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                PropertyInfo pi = sender.GetType().GetProperty("Name");
                if (pi != null && pi.PropertyType == typeof(string))
                {
                    name = (string)pi.GetValue(sender, null);
                }
            }
            OnChanged(e.PropertyName);
        }

        /// <summary>
        /// On a pending Name change of the value, the value's Name as it reads at that moment is
        /// stored in ChangedValue before forwarding. The collection's changing handler reads
        /// ChangedValue as the key to move to.
        /// </summary>
        private void Feature_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName.Equals("Name"))
            {
                PropertyInfo pi = sender.GetType().GetProperty("Name");
                if (pi != null)
                {
                    ChangedValue = pi.GetValue(sender, null);
                }
            }
            OnChanging(e.PropertyName);
        }

        public string Name
        {
            get
            {
                return name;
            }
            // The changing notification is raised before the assignment, so the collection rekeys
            // or throws while GetKeyForItem still returns the old name. If it throws, name stays
            // unchanged. Example: with "a" and "b" held, setting a's Name to "b" throws and a
            // keeps "a", while setting it to "c" first moves the key from "a" to "c".
            set
            {
                ChangedValue = value;
                OnChanging("Name");
                name = value;
                OnChanged("Name");
            }
        }

        [XmlIgnore]
        [ReadOnly(true)]
        public object ChangedValue
        {
            get { return changedValue; }
            set { changedValue = value; }
        }

        public virtual object Value
        {
            get
            {
                return value;
            }
            set
            {
                OnChanging("Value");

                // The old value is detached before it is replaced; otherwise it would keep
                // forwarding its notifications through this feature. The new value is hooked once
                // it is stored.
                TryRemoveEvents();

                this.value = value;

                TryAddEvents();

                OnChanged("Value");
            }
        }

        public string FeatureDescription
        {
            get
            {
                return featureDescription;
            }
            set
            {
                OnChanging("FeatureDescription");
                featureDescription = value;
                OnChanged("FeatureDescription");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnChanged(string option)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(option));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        protected void OnChanging(string option)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(option));
            }
        }
    }

    /// <summary>
    /// Represents the general collection of features.
    /// </summary>
    [Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(CollectionEditor))]
    public class FeaturesCollection : KeyedCollection<string, Feature>, INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// This class contains event parameters for the FeaturesCollection.FeatureChangedEvent.
        /// </summary>
        public class EventFeaturesCollectionChanged : EventArgs
        {
            public enum EReason { Unknown, Insert, Set, Remove }

            private EReason reason;
            private Feature feature;
            /// <summary>
            /// This stays -1 when the two-argument constructor is used. The bulk operations use
            /// that constructor, together with a null Feature.
            /// </summary>
            private int index = -1;


            public EventFeaturesCollectionChanged(Feature f, EReason r, int i)
            {
                this.feature = f;
                this.reason = r;
                this.index = i;
            }

            public EventFeaturesCollectionChanged(Feature f, EReason r)
            {
                this.feature = f;
                this.reason = r;
            }

            public int Index
            {
                get { return this.index; }
                set { this.index = value; }
            }

            public Feature Feature
            {
                get { return this.feature; }
            }

            public EReason Reason
            {
                get { return this.reason; }
            }
        }

        /// <summary>
        /// Occurs when a value stored in the FeaturesCollection is changed.
        /// </summary>
        public event EventHandler<EventFeaturesCollectionChanged> FeatureChangedEvent;

        /// <summary>
        /// Retrieves the key for the specified feature.
        /// </summary>
        /// <param name="item">The feature from which to retrieve the key.</param>
        /// <returns>The key for the specified feature.</returns>
        protected override string GetKeyForItem(Feature item)
        {
            // The key is read live from the feature's current name, so a rename has to move the
            // key before the name field changes.
            return item.Name;
        }

        /// <summary>
        /// Adds events to the feature.
        /// </summary>
        /// <param name="f">Feature.</param>
        private void AddEvents(Feature f)
        {
            f.PropertyChanged += new PropertyChangedEventHandler(feature_PropertyChanged);
            f.PropertyChanging += new PropertyChangingEventHandler(featue_PropertyChanging);
        }

        /// <summary>
        /// Removes events from the feature.
        /// </summary>
        /// <param name="f">Feature.</param>
        private void RemoveEvents(Feature f)
        {
            f.PropertyChanged -= new PropertyChangedEventHandler(feature_PropertyChanged);
            f.PropertyChanging -= new PropertyChangingEventHandler(featue_PropertyChanging);
        }

        /// <summary>
        /// Sets all features to null.
        /// </summary>
        public void ClearValues()
        {
            // Values are cleared through each feature so the null assignments are still forwarded;
            // the features stay in the collection with their handlers.
            foreach (Feature f in this)
            {
                this[f.Name].Value = null;
            }
            // After the per-feature Value notifications, one Set event with a null feature and
            // index -1 covers the whole batch. The empty property name signals that any property
            // may have changed.
            OnChanged(new EventFeaturesCollectionChanged(null, EventFeaturesCollectionChanged.EReason.Set));
            OnChanged(string.Empty);
        }

        /// <summary>
        /// Adds range of features into the collection.
        /// </summary>
        /// <param name="range">Range of features.</param>
        public void AddRange(ICollection<Feature> range)
        {
            foreach (Feature f in range)
            {
                // The base insert is called directly so the InsertItem override raises no per-item
                // events. A duplicate name makes the base throw, and the features before it stay
                // added and hooked.
                base.InsertItem(this.Count, f);
                AddEvents(f);
            }
            // A single Insert event with a null feature and index -1 stands for the whole range.
            OnChanged(new EventFeaturesCollectionChanged(null, EventFeaturesCollectionChanged.EReason.Insert));
            OnChanged(string.Empty);
        }

        /// <summary>
        /// Converts the current collection to dictionary of Feature objects.
        /// </summary>
        /// <returns>Returns IDictionary representation of FeaturesCollection.</returns>
        public IDictionary<string, Feature> ToDictionary()
        {
            // Returns the live lookup dictionary rather than a copy. KeyedCollection creates it on
            // the first insert, so it is null before any item has been added.
            return base.Dictionary;
        }

        /// <summary>
        /// Occurs when any child feature's value is about to be changed.
        /// </summary>
        /// <param name="sender">Feature object which is changing.</param>
        /// <param name="e">Event parameter.</param>
        private void featue_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Only rename notifications that carry a string in ChangedValue are checked. A
            // different name that is already in use throws, which aborts the sender's Name setter
            // before its field changes. ChangeItemKey finds the current key through GetKeyForItem,
            // which still returns the old name at this point.
            if (e.PropertyName == "Name" && (sender as Feature).ChangedValue is string)
            {
                string newName = (string)(sender as Feature).ChangedValue;
                string oldName = (sender as Feature).Name;
                if (newName != oldName && this.Contains(newName))
                {
                    throw new Exception(string.Format("The object with the same name \"{0}\" olready exists.", newName));
                }
                this.ChangeItemKey(this[oldName], newName);
            }
            OnChanging(e.PropertyName);
        }

        /// <summary>
        /// Occurs when the child feature's value is changed.
        /// </summary>
        /// <param name="sender">Feature object which is changing.</param>
        /// <param name="e">Event parameter.</param>
        private void feature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Child property names are forwarded as this collection's own, with the collection as
            // sender.
            OnChanged(e.PropertyName);
        }

        #region Overrides

        protected override void ClearItems()
        {
            // Handlers are detached while the items can still be enumerated, before the base
            // empties the collection.
            foreach (Feature item in this)
            {
                RemoveEvents(item);
            }
            base.ClearItems();
            OnChanged(new EventFeaturesCollectionChanged(null, EventFeaturesCollectionChanged.EReason.Remove));
            OnChanged(string.Empty);
        }

        protected override void InsertItem(int index, Feature item)
        {
            // The base insert runs first, so a duplicate name throws before any handler is
            // attached or any event is raised.
            base.InsertItem(index, item);
            AddEvents(item);
            OnChanged(new EventFeaturesCollectionChanged(item, EventFeaturesCollectionChanged.EReason.Insert, index));
            OnChanged(item.Name);
        }

        protected override void RemoveItem(int index)
        {
            // The feature is read before removal so its handlers can be detached and it can be
            // reported with its former index.
            Feature item = this[index];
            RemoveEvents(item);
            base.RemoveItem(index);

            OnChanged(new EventFeaturesCollectionChanged(item, EventFeaturesCollectionChanged.EReason.Remove, index));
            OnChanged(item.Name);
        }

        protected override void SetItem(int index, Feature item)
        {
            // Detaching the replaced feature first keeps its later notifications from reaching
            // this collection.
            RemoveEvents(this[index]);

            base.SetItem(index, item);
            AddEvents(item);
            OnChanged(new EventFeaturesCollectionChanged(item, EventFeaturesCollectionChanged.EReason.Set, index));
            OnChanged(item.Name);
        }

        #endregion Overrides

        /// <summary>
        /// Iterates all features of the collection and execute the specified action for each item.
        /// </summary>
        /// <param name="action">Feature method.</param>
        public void ForEach(Action<Feature> action)
        {
            foreach (Feature item in this)
            {
                action(item);
            }
        }

        /// <summary>
        /// Returns a collection of feature names.
        /// </summary>
        /// <returns>Collection of feature names.</returns>
        public System.Collections.Generic.ICollection<string> GetNames()
        {
            // The dictionary exists only after the first insert. Keys is a live view, not a
            // snapshot.
            if (this.Dictionary == null)
            {
                return new List<string>();
            }
            return this.Dictionary.Keys;
        }

        /// <summary>
        /// Returns an array of feature values.
        /// </summary>
        /// <returns>Array of values.</returns>
        public object[] GetOnlyValues()
        {
            // Values come back in index order, which is insertion order, and null values are kept.
            object[] output = new object[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                output[i] = this[i].Value;
            }
            return output;
        }

        public void SetFromArrays(string[] names, object[] values)
        {
            // Only pairs present in both arrays are used. With three names and two values, the
            // third name is ignored.
            int num = Math.Min(names.Length, values.Length);

            // base.ClearItems skips the override, so no Remove event is raised. The only
            // collection event for the replacement is the Insert raised by AddRange.
            base.ClearItems();

            Feature[] featARR = new Feature[num];
            for (int i = 0; i < num; i++)
            {
                featARR[i] = new Feature(names[i], values[i]);
            }
            this.AddRange(featARR);
        }

        public void SetFromArray(object[] values)
        {
            int num = values.Length;

            base.ClearItems();

            // An empty array only clears the collection, and no event is raised.
            if (num > 0)
            {
                Feature[] featARR = new Feature[num];
                for (int i = 0; i < num; i++)
                {
                    // Each feature's key comes from the value's own public string Name property,
                    // read by reflection.
                    System.Reflection.PropertyInfo pi = values[i].GetType().GetProperty("Name");
                    if (pi != null && pi.PropertyType == typeof(string))
                    {
                        string name = (string)pi.GetValue(values[i], null);
                        featARR[i] = new Feature(name, values[i]);
                    }
                }
                this.AddRange(featARR);
            }
        }

        /// <summary>
        /// Need to call the FeaturesCollectionChanged event with some extended 
        /// arguments when an item was set, removed or inserted for collection.
        /// </summary>
        /// <param name="e">Event parameters.</param>
        private void OnChanged(EventFeaturesCollectionChanged e)
        {
            if (FeatureChangedEvent != null)
            {
                FeatureChangedEvent(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnChanged(string option)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(option));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        protected void OnChanging(string option)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(option));
            }
        }


    }
}
