/*
 * List helpers for vectors: AddUnique appends only when Contains finds no element equal to the
 * item within epsilon.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalmeRel {
	public static class ListExtensions {
		public static void Add(this IList<Float2> list, float x, float y) {
			list.Add(new Float2(x, y));
		}

		public static bool AddUnique<TItem , TEpsilon>(this IList<TItem> list, TItem item, TEpsilon epsilon) where TItem : IEpsilonEquatable<TItem, TEpsilon> {
			if(Contains(list, item, epsilon)) return false;
			list.Add(item);
			return true;
		}

		/// <summary>
		/// Linear scan, so each AddUnique costs time proportional to the list length.
		/// </summary>
		public static bool Contains<TItem , TEpsilon>(this IList<TItem> list, TItem item, TEpsilon epsilon) where TItem : IEpsilonEquatable<TItem, TEpsilon> {
			return list.Any(item1 => item1.EpsilonEquals(item, epsilon));
		}
	}
}
