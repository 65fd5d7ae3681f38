/*
 * Keeps at most MaxCount items, overwriting the oldest slot once it is full, and can return the
 * items newest first. CurrentIndex marks the slot written last and is -1 when the buffer is empty.
 * Add, Remove and GetOrderedList depend on it and the inner list agreeing, so both change together
 * under the write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Pridanex.HRSoft.Framework.Common.Utils
{
    public class RingBuffer<T> : ICollection<T>
    {
        private readonly List<T> _innerList = new List<T>();
        /// <summary>
        /// Recursion is required because Add reads Count, which takes the read lock while the same
        /// thread already holds the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _syncRoot = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// maxCount must be positive. With zero or less, the first Add takes the overwrite branch
        /// and throws ArgumentOutOfRangeException on the empty list.
        /// </summary>
        public RingBuffer(int maxCount)
        {
            MaxCount = maxCount;
            CurrentIndex = -1;
        }

        public int Count
        {
            get
            {
                _syncRoot.EnterReadLock();
                try
                {
                    return _innerList.Count;
                }
                finally
                {
                    if (_syncRoot.IsReadLockHeld)
                    {
                        _syncRoot.ExitReadLock();
                    }
                }
            }
        }

        /// <summary>
        /// Storage index of the item added last. It wraps once the buffer is full, so storage order
        /// is not insertion order.
        /// </summary>
        public int CurrentIndex { get; private set; }

        public bool IsReadOnly { get; }

        public int MaxCount { get; }

        /// <summary>
        /// Indexes raw storage, not recency; GetOrderedList gives newest-first order.
        /// </summary>
        public T this[int index]
        {
            get
            {
                _syncRoot.EnterReadLock();
                try
                {
                    return _innerList[index];
                }
                finally
                {
                    if (_syncRoot.IsReadLockHeld)
                    {
                        _syncRoot.ExitReadLock();
                    }
                }
            }
        }

        public void Add(T item)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("ReadOnlyRingBuffer!");
            }

            _syncRoot.EnterWriteLock();
            try
            {
                // Below capacity the item is inserted just after CurrentIndex, so it still follows
                // the newest item after a Remove. With MaxCount 3, [d, c] at index 0 plus f gives
                // [d, f, c] at index 1.
                if (Count < MaxCount)
                {
                    _innerList.Insert(CurrentIndex + 1, item);
                    CurrentIndex++;
                }
                else
                {
                    // At capacity CurrentIndex advances and wraps, overwriting the oldest slot.
                    // With MaxCount 3, [a, b, c] at index 2 plus d gives [d, b, c] at index 0.
                    if ((CurrentIndex + 1) < MaxCount)
                    {
                        CurrentIndex++;
                    }
                    else
                    {
                        CurrentIndex = 0;
                    }

                    _innerList[CurrentIndex] = item;
                }
            }
            finally
            {
                if (_syncRoot.IsWriteLockHeld)
                {
                    _syncRoot.ExitWriteLock();
                }
            }
        }

        public void Clear()
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("ReadOnlyRingBuffer!");
            }

            _syncRoot.EnterWriteLock();
            try
            {
                _innerList.Clear();
                CurrentIndex = -1;
            }
            finally
            {
                if (_syncRoot.IsWriteLockHeld)
                {
                    _syncRoot.ExitWriteLock();
                }
            }
        }

        public bool Contains(T item)
        {
            _syncRoot.EnterReadLock();
            try
            {
                return _innerList.Contains(item);
            }
            finally
            {
                if (_syncRoot.IsReadLockHeld)
                {
                    _syncRoot.ExitReadLock();
                }
            }
        }

        public bool Contains(T item, IEqualityComparer<T> equalityComparer)
        {
            _syncRoot.EnterReadLock();
            try
            {
                return _innerList.Any(x => equalityComparer.Equals(x, item));
            }
            finally
            {
                if (_syncRoot.IsReadLockHeld)
                {
                    _syncRoot.ExitReadLock();
                }
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _syncRoot.EnterReadLock();
            try
            {
                _innerList.CopyTo(array, arrayIndex);
            }
            finally
            {
                if (_syncRoot.IsReadLockHeld)
                {
                    _syncRoot.ExitReadLock();
                }
            }
        }

        public IEnumerator<T> GetEnumerator() => _innerList.GetEnumerator();

        /// <summary>
        /// Walks backwards from CurrentIndex, wrapping from 0 to the last slot, until it reaches
        /// CurrentIndex again. For example, [d, e, c] at index 1 yields e, d, c.
        /// </summary>
        public IList<T> GetOrderedList()
        {
            _syncRoot.EnterReadLock();
            try
            {
                var orderedList = new List<T>();
                var currentIndex = CurrentIndex;

                do
                {
                    if (currentIndex < 0)
                    {
                        currentIndex = _innerList.Count - 1;
                        // Covers an empty buffer, where both indexes are -1, and a wrap that lands
                        // on the already-added start item.
                        if (currentIndex == CurrentIndex)
                        {
                            // Reached CurrentIndex , exit Loop
                            break;
                        }
                    }

                    orderedList.Add(_innerList[currentIndex]);
                    currentIndex--;
                } while (currentIndex != CurrentIndex);

                return orderedList;
            }
            finally
            {
                if (_syncRoot.IsReadLockHeld)
                {
                    _syncRoot.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Removes the first equal item and shifts CurrentIndex so it keeps pointing at the same
        /// newest item, or at the previous one if the newest item was removed.
        /// </summary>
        public bool Remove(T item)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("ReadOnlyRingBuffer!");
            }

            _syncRoot.EnterWriteLock();
            try
            {
                var itemIndex = _innerList.IndexOf(item);

                if (itemIndex < 0 || !_innerList.Remove(item))
                {
                    return false;
                }

                // Items at or below CurrentIndex move left by one. For example, removing d from
                // [d, e, c] at index 1 gives [e, c] at index 0, still pointing at e.
                if (itemIndex == CurrentIndex || itemIndex < CurrentIndex)
                {
                    CurrentIndex--;
                    // Removing current slot 0 wraps to the last item, and an emptied buffer keeps
                    // -1.
                    if ((CurrentIndex < 0) && (_innerList.Count > 0))
                    {
                        CurrentIndex = _innerList.Count - 1;
                    }
                }

                return true;
            }
            finally
            {
                if (_syncRoot.IsWriteLockHeld)
                {
                    _syncRoot.ExitWriteLock();
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
