/*
 * Exception carrying epsilon, a curve and a ray, which it prints as C# statements. The ray is
 * built from its Origin and Direction construction strings and the curve from
 * Bezier.ToCsharpConstruction.
 */
using System.Text;

namespace GalmeRel.Shapes2
{
	public class FindRayBezierIntersectionException<TVector> : AlgorithmProblemException
		where TVector : IVector<TVector>
	{
		public readonly IBezier<TVector> Bezier;
		public readonly Ray<TVector> Ray;

		public FindRayBezierIntersectionException(float epsilon, IBezier<TVector> bezier, Ray<TVector> ray) : base(
			epsilon)
		{
			Bezier = bezier;
			Ray = ray;
		}

		protected override string MakeEntitiesConstructionCodeImpl()
		{
			var builder = new StringBuilder();
			builder.AppendFormat("var ray = new Ray<{0}>(", typeof(TVector).Name);
			builder.Append(Ray.Origin.ConstructionString);
			builder.Append(", ");
			builder.Append(Ray.Direction.ConstructionString);
			builder.AppendLine(");");
			// Bezier is qualified with its namespace because inside this class the bare name binds
			// to the Bezier field.
			builder.AppendLine("var bezier = " + GalmeRel.Shapes2.Bezier.ToCsharpConstruction(Bezier) + ";");
			return builder.ToString();
		}
	}
}
