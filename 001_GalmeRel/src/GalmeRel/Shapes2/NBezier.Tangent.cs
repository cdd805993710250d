using System.Collections.Generic;

namespace GalmeRel.Shapes2
{
	public partial class NBezier<TVector>
	{
		/// <summary>
		/// The curve's point at t by de Casteljau, moved by parallel along the curve's normal at
		/// t: the point of the parallel curve at that distance. The normal is the unit tangent
		/// turned a quarter turn counterclockwise in the first two components, so a nonzero
		/// parallel needs a 2D curve.
		/// </summary>
		public static TVector CalculatePoint(IList<TVector> points, float t, float parallel)
		{
			var triangleMatrix = BuildDeCasteljauMatrix(points, t);
			var point = triangleMatrix[triangleMatrix.Length - 1][0];
			if (parallel == 0f)
				return point;

			var tangent = CalculateTangent(triangleMatrix);
			return point.Add(point.Make(new[] { -tangent[1], tangent[0] }).Scale(parallel));
		}

		public TVector CalculateTangent(float t)
		{
			return CalculateTangent(BuildDeCasteljauMatrix(controlPoints, t));
		}

		/// <summary>
		/// The two points of the last but one row of the de Casteljau triangle lie on the tangent
		/// at t.
		/// </summary>
		private static TVector CalculateTangent(TVector[][] triangleMatrix)
		{
			var row = triangleMatrix[triangleMatrix.Length - 2];
			return row[1].Subtract(row[0]).Normalize();
		}
	}
}
