/*
 * Copies a list into a new List by calling Clone on each item, keeping the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarneVo.Basic {
	public static class ListExtesions {
		public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable {
			// A null item throws here, since Clone is called on every item.
			return listToClone.Select(item => (T) item.Clone()).ToList();
		}
	}
}
