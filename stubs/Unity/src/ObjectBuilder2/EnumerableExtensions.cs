// Stand-in for Unity 2/3's Microsoft.Practices.ObjectBuilder2.EnumerableExtensions (ForEach).
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs <paramref name="action"/> on each item of <paramref name="sequence"/> in order.</summary>
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            foreach (var item in sequence)
            {
                action(item);
            }
        }
    }
}
