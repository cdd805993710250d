/*
 * Shape defined by a list of Bézier segments.
 */
namespace GalmeRel.Shapes2 {
	public class Area<TVector> : IShape<TVector> where TVector : IVector<TVector>, IEpsilonEquatable<TVector, float> {
		readonly System.Collections.Generic.List<IBezier<TVector>> segments;
		public Area(System.Collections.Generic.IEnumerable<IBezier<TVector>> beziers) {
			// The enumerable is copied, so later changes to the caller's collection do not alter
			// this area.
			segments = new System.Collections.Generic.List<IBezier<TVector>>(beziers);
		}
		public System.Collections.Generic.IEnumerable<IBezier<TVector>> GetSegments() {
			// Returns the internal list itself, not a copy.
			return segments;
		}
	}
}
