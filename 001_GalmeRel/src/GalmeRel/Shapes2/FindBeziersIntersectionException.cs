/*
 * Exception thrown by the curve-curve intersection search when its queue passes 20000 pairs. It
 * keeps both curves so that MakeEntitiesConstructionCodeImpl can print them as var bezier1 and var
 * bezier2 statements.
 */
namespace GalmeRel.Shapes2
{
	public class FindBeziersIntersectionException<TVector> : AlgorithmProblemException where TVector : IVector<TVector>
	{
		public readonly IBezier<TVector> Bezier1;
		public readonly IBezier<TVector> Bezier2;

		public FindBeziersIntersectionException(float epsilon, IBezier<TVector> bezier1, IBezier<TVector> bezier2)
			: base(epsilon)
		{
			Bezier1 = bezier1;
			Bezier2 = bezier2;
		}

		protected override string MakeEntitiesConstructionCodeImpl()
		{
			return "var bezier1 = " + Bezier.ToCsharpConstruction(Bezier1) + "; var bezier2 = " +
			       Bezier.ToCsharpConstruction(Bezier2) + ";";
		}
	}
}
