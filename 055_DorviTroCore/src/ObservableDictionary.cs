/*
 * Keeps key/value pairs in a list ordered by insertion or by explicit position, alongside a
 * key-to-position dictionary, so the collection enumerates in that order and finds keys without
 * scanning. Add, Insert, Remove, RemoveAt and Clear change the list and raise CollectionChanged
 * with Add, Remove or Reset. Changing the value of an existing key only alters the stored pair,
 * and that pair's own notifications report the change. Merge copies pairs from another instance
 * under one of the MergeOptions rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DorviTro.Core
{
    public class ObservableDictionary <K , V> : INotifyCollectionChanged ,IEnumerable<ObservableKeyValuePair<K , V>>
{
        /// <summary>
        /// Selects how Merge treats keys that already exist. None has no case in Merge and falls to
        /// its default branch, which throws NotSupportedException.
        /// </summary>
        public enum MergeOptions
        {
            None,
            Overwrite,
            Keep,
            Exception
        }
    

        /// <summary>
        /// Pairs in enumeration order; positions in this list are the values stored in indices.
        /// </summary>
        private List<ObservableKeyValuePair<K, V>> data = new List<ObservableKeyValuePair<K, V>>();
        /// <summary>
        /// Maps each key to its position in data. Every mutating method must keep
        /// indices[data[i].Key] == i for all i, because each lookup goes through this map.
        /// </summary>
        private Dictionary<K, int> indices = new Dictionary<K, int>();

		public event NotifyCollectionChangedEventHandler CollectionChanged;

        public V this[K key]
		{
			get
			{
				return this.GetValue(key);
			}

			set
			{
				// An existing key keeps its pair and position. The value is written into that
				// pair, which raises the pair's own events but no CollectionChanged.
				if (this.ContainsKey(key))
				{
					this.data[this.indices[key]].Value = value;
				}
				else
				{
					this.Add(key, value);
				}
			}
		}

	  public int Count
	  {
			get
			{
				return this.data.Count;
			}
		}

	public virtual void Add(K key, V value)
	{
        // A duplicate key is ignored silently, with no change and no event.
        if (!this.ContainsKey(key))
        {
            ObservableKeyValuePair<K, V> item = new ObservableKeyValuePair<K, V>(key, value);

            this.data.Add(item);
            // The new pair is at the end of the list, so its position is the new count minus one.
            this.indices[key] = this.data.Count - 1;
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
        }
	}

	public virtual void Insert(K key, V value , int idx)
	{
        if (!this.ContainsKey(key))
        {
            // Every entry at or after idx moves up one before the list insert. For example, with
            // a, b, c at 0, 1, 2, inserting d at 1 leaves a at 0, b at 2, c at 3 and d at 1.
            for (var i = 0; i < this.data.Count; i++)
            {
                if (this.indices[this.data[i].Key] >= idx)
                {
                   this.indices[this.data[i].Key] = this.indices[this.data[i].Key]+1;
                }
            }

            ObservableKeyValuePair<K, V> item = new ObservableKeyValuePair<K, V>(key, value);

            this.data.Insert(idx, item);
            this.indices[key] = idx;
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
        }
	}

	public bool TryGetValue(K key, out V value)
	{
		if (this.ContainsKey(key))
		{
			value = this.GetValue(key);
			return true;
		}
		else
		{
			value = default(V);
			return false;
		}
	}


	public virtual bool Remove(K key)
	{
		if (this.ContainsKey(key))
		{
			int idx = this.indices[key];
			ObservableKeyValuePair<K, V> item = this.data[idx];

			// The key leaves the map first, so the renumbering loop only visits keys still
			// present. Entries after idx move down one; for example, removing b from a, b, c moves
			// c from 2 to 1.
			this.indices.Remove(key);
			this.data.RemoveAt(idx);
			for (var i = idx; i < this.data.Count; i++)
			{
                if (this.indices[this.data[i].Key] >= idx)
                {
                    this.indices[this.data[i].Key] = this.indices[this.data[i].Key] - 1;
                }
			}

			if (this.CollectionChanged != null)
			{
				// The event carries the old position so listeners can locate the removed item.
				this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, idx));
			}

			return true;
		}

		return false;
	}


	public virtual bool RemoveAt(int idx)
	{
		// A position at or above Count returns false instead of throwing.
		if (this.data.Count > idx)
		{
			ObservableKeyValuePair<K, V> item = this.data[idx];

            this.indices.Remove(item.Key);
			  
			this.data.RemoveAt(idx);
			for (var i = idx; i < this.data.Count; i++)
			{
                this.indices[this.data[i].Key] = this.indices[this.data[i].Key] - 1;
			}
			if (this.CollectionChanged != null)
			{
				this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, idx));
			}

			return true;
		}

		return false;
	}



    public bool ContainsKey(K key)
    {
        return this.indices.ContainsKey(key);
    }

    /// <summary>
    /// Like IndexOf, this uses the dictionary indexer directly, so a missing key throws
    /// KeyNotFoundException.
    /// </summary>
    public ObservableKeyValuePair<K, V> GetPair(K key)
    {
        return this.data[this.indices[key]];
    }


    public void Merge(ObservableDictionary<K, V> additional, MergeOptions options)
    {
        switch (options)
        {
            case MergeOptions.Overwrite:
                // Overwrite goes through the indexer. Existing keys change their value in place,
                // and new keys are appended in the order of additional.
                foreach (var item in additional)
                {
                    this[item.Key] = item.Value;
                }
                break;

            case MergeOptions.Keep:
                foreach (var item in additional)
                {
                    if (!this.ContainsKey(item.Key))
                    {
                        this[item.Key] = item.Value;
                    }
                }
                break;
            // Entries merged before a clashing key is reached stay in this dictionary when the
            // exception is thrown.
            case MergeOptions.Exception:
                foreach (var item in additional)
                {
                    if (this.ContainsKey(item.Key))
                    {
                        throw new Exception("Cannot merge, since key " + item.Key.ToString() + " already exists");
                    }
                    else
                    {
                        this[item.Key] = item.Value;
                    }
                }
                break;
            default:
                throw new NotSupportedException("Merge option " + options + " is not supported");
        }
    }

    private V GetValue(K key)
    {
        return this.data[this.indices[key]].Value;
    }

    public void Clear()
    {
        // Reset is raised only when something was removed; clearing an empty dictionary raises
        // nothing.
        if (this.indices.Count > 0)
        {
            this.indices.Clear();
            this.data.Clear();

            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }

    public IEnumerator<ObservableKeyValuePair<K, V>> GetEnumerator()
    {
        return this.data.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

      public int IndexOf(K key)
        {
            return this.indices[key];
        }

    }
} 
