/*
 * An AlgorithmProblemException that carries epsilon, an optional inner exception and two areas,
 * which it can print as C# construction code.
 */
using System;
using System.Text;

namespace GalmeRel.Shapes2
{
	public class FindAreaIntersectionException<TVector> : AlgorithmProblemException
		where TVector : IVector<TVector>, IEpsilonEquatable<TVector, float>
	{
		public readonly Area<TVector> Area1;
		public readonly Area<TVector> Area2;

		public FindAreaIntersectionException(float epsilon, Area<TVector> area1, Area<TVector> area2) : base(epsilon)
		{
			Area1 = area1;
			Area2 = area2;
		}

		public FindAreaIntersectionException(float epsilon, Exception exception, Area<TVector> area1, Area<TVector> area2)
			: base(epsilon, exception)
		{
			Area1 = area1;
			Area2 = area2;
		}

		/// <summary>
		/// Emits var area1 = new Area&lt;Name&gt;(...); and the same for area2, built from each
		/// area's segments by Bezier.ToCsharpConstruction. It uses the unqualified type name and
		/// puts no separator between the statements beyond their semicolons.
		/// </summary>
		protected override string MakeEntitiesConstructionCodeImpl()
		{
			var builder = new StringBuilder();
			builder.AppendFormat("var area1 = new Area<{0}>(", typeof(TVector).Name);
			builder.Append(Bezier.ToCsharpConstruction(Area1.GetSegments()));
			builder.Append(");");
			builder.AppendFormat("var area2 = new Area<{0}>(", typeof(TVector).Name);
			builder.Append(Bezier.ToCsharpConstruction(Area2.GetSegments()));
			builder.Append(");");

			return builder.ToString();
		}
	}
}
