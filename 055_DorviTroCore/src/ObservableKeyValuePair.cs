/*
 * Holds a key and a mutable value, and notifies listeners when the value changes through both
 * INotifyPropertyChanged ("Value") and a typed ValueChanged event that carries the old and new
 * values. The constructor picks the equality test the Value setter uses to decide whether a write
 * counts as a change.
 */
using System;
using System.ComponentModel;

namespace DorviTro.Core
{
    public class ObservableKeyValuePair<K, V> : INotifyPropertyChanged 
    {
        #region classattributes
        private K key;
        private V value;
        #endregion

        /// <summary>
        /// Invoked when the associated <see cref="Value"/> has changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        private Func<V, V, bool> comparer;

        public ObservableKeyValuePair(K key, V value)
        {
            this.key = key;
            this.value = value;
            // Value types and strings compare by Equals, other reference types by identity.
            // Assigning a distinct but equal object therefore still counts as a change and raises
            // both events.
            if (typeof(V).IsValueType || typeof(V) == typeof(string))
            {
                comparer = (x, y) => Object.Equals(x, y);
            }
            else
            {
                comparer = (x, y) => Object.ReferenceEquals(x, y);
            }
        }
        
        public K Key
        {
          get
          {
            return this.key;
          }

          // Writes to Key are discarded, so the key stays as set in the constructor.
          set {}
        }
            
        public V Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // Writing an equal value, by the comparer chosen in the constructor, changes
                // nothing and raises no events.
                if (!this.comparer(this.value, value))
                {
					V oldValue = this.value;
					this.value = value;
					this.RaiseValueChanged(oldValue, this.value);
				}
            }
        }

        public override string ToString()
        {
            return string.Format("Observable key/value-pair {0}: {1}", this.Key, this.Value);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged fires before ValueChanged, and by then the field already holds newValue.
        /// </summary>
        protected void RaiseValueChanged(V oldValue, V newValue)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, new ValueChangedEventArgs(oldValue, newValue));
            }
        }

        public class ValueChangedEventArgs : EventArgs
        {
            private Tuple<V, V> tuple;

            public ValueChangedEventArgs(V oldValue, V newValue)
            {
                this.tuple = new Tuple<V, V>(oldValue, newValue);
            }

            public V OldValue
            {
                get
                {
                    return this.tuple.Item1;
                }
            }

            public V NewValue
            {
                get
                {
                    return this.tuple.Item2;
                }
            }
        }
    }
}
