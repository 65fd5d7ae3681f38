/*
 * Keeps the most recent items up to a fixed capacity and overwrites the oldest once full. The list
 * fills by appending until Count reaches Capacity. After that, position marks the next slot to
 * overwrite, which is also the oldest item, and ToArray rotates from there so items come out
 * oldest first. Changing Capacity rebuilds the list and keeps the newest items.
 */
using System;
using System.Collections.Generic;

namespace DorviTro.Core.Utils
{
    public class RingBuffer<T>
    {

        #region Defines

        public delegate void SetItemHandle(T item);
        public event SetItemHandle EventSetItem;
        public event EventHandler EventCapacityChanged;

        #endregion


        #region Constructors

        public RingBuffer()
            : this(20)
        {
        }

        public RingBuffer(int capacity)
        {
            // The minimum of 3 is applied only here; the Capacity setter accepts any value the
            // list allows.
            list = new List<T>(Math.Max(3, capacity));
        }

        #endregion


        #region Events

        private void OnCapacityChanged()
        {
            if (EventCapacityChanged != null)
            {
                EventCapacityChanged(this, EventArgs.Empty);
            }
        }

        #endregion


        #region Buffer Operations

        public int Capacity
        {
            get { return list.Capacity; }
            set
            {
                if (list.Capacity != value)
                {
                    var items = ToArray();
                    list.Clear();
                    list.Capacity = value;
                    // The loop copies from the oldest-first snapshot, so only the newest items
                    // that fit remain. Shrinking [2, 3, 4] to 2, for example, keeps 3 and 4.
                    for (int i = Math.Max(0, items.Length - value); i < items.Length; i++)
                    {
                        list.Add(items[i]);
                    }
                    position = 0;
                    OnCapacityChanged();
                }
            }
        }

        private void OnSetItem(T item)
        {
            if (EventSetItem != null)
            {
                EventSetItem(item);
            }
        }

        public void SetItem(T item)
        {
            // Example with capacity 3: after 1, 2 and 3 the list is full. Adding 4 overwrites slot
            // 0, giving [4, 2, 3] with position 1, and ToArray then returns 2, 3, 4.
            if (list.Capacity > list.Count)
            {
                list.Add(item);
            }
            else
            {
                if (list.Capacity == position)
                {
                    position = 0;
                }

                list[position] = item;
                position += 1;
            }

            OnSetItem(item);
        }

        public T[] ToArray()
        {
            var output = new T[list.Count];
            if (position > 0)
            {
                list.CopyTo(position, output, 0, output.Length - position);
                list.CopyTo(0, output, output.Length - position, position);
            }
            else
            {
                list.CopyTo(output);
            }
            return output;
        }

        #endregion


        #region Fields

        private List<T> list;
        /// <summary>
        /// Stays 0 until the list is full, so ToArray's rotating branch only runs when Count equals
        /// Capacity.
        /// </summary>
        private int position;

        #endregion

    }
}
