/*
 * Exception for geometry algorithm failures whose Message is generated C# source: an epsilon
 * declaration followed by the text each subclass builds in MakeEntitiesConstructionCodeImpl.
 */
using System;

namespace GalmeRel.Shapes2 {
	public abstract class AlgorithmProblemException: Exception {
		public readonly float Epsilon;

		protected abstract string MakeEntitiesConstructionCodeImpl();
		
		protected AlgorithmProblemException(float epsilon) {
			this.Epsilon = epsilon;
		}

		protected AlgorithmProblemException(float epsilon, Exception innerException) : base(string.Empty, innerException) {
			this.Epsilon = epsilon;
		}

		protected AlgorithmProblemException(string message) : base(message) {
		}

		public override string Message {
			get {
				return MakeEntitiesConstructionCode();
			}
		}

		public string MakeEntitiesConstructionCode() {
			// The round-trip format with invariant culture prints the float so it parses back to
			// the same value with a dot separator, for example "var epsilon = 0.001f; ".
			return string.Format("var epsilon = {0}f; {1}", Epsilon.ToString("r", System.Globalization.CultureInfo.InvariantCulture), MakeEntitiesConstructionCodeImpl());
		}
	}
}
