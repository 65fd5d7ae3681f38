using System;

namespace DorviTro.Algorithms
{
    /// <summary>
    /// One input or output value of an algorithm, declared with its type.
    /// </summary>
    public class DataItem
    {
        public DataItem(Type type)
        {
            Type = type;
            // Value types start with their default, so they can be read before they are set.
            Item = type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Gets the declared type of the value.
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Item { get; set; }
    }
}
