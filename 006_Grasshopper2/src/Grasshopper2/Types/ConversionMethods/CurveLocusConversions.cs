/*
 * Supplies static Convert overloads that turn numbers and points into CurveLocus or SurfaceLocus
 * values, each writing its result through an out parameter and tagged with Merit and Explanation
 * attributes. For CurveLocus, integers are widened to double and routed through the double
 * overload, and 2D points go through the 3D point overload, so every numeric input ends in
 * FromParameter and every point in FromPoint. SurfaceLocus instead reads 2D points and complex
 * numbers as (u,v) parameters and only 3D points as positions.
 */
using System.Numerics;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Eto.Drawing;
using System.Runtime.CompilerServices;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods;

public class CurveLocusConversions : ConversionRepository
{
	#region CurveLocus
	[Merit(Merit.Fair)]
	[Explanation("Maps the integer to a curve parameter value.")]
	public static void Convert(int from, out CurveLocus to) => Convert((double)from, out to);
	/// <summary>
	/// The explicit cast rounds integers beyond 2^53 and gives infinity outside the double range,
	/// so 2^53 + 1 reaches FromParameter as 2^53.
	/// </summary>
	[Merit(Merit.Fair)]
	[Explanation("Maps the integer to a curve parameter value.")]
	public static void Convert(BigInteger from, out CurveLocus to) => Convert((double)from, out to);

	[Merit(Merit.Fair)]
	[Explanation("Maps the number to a curve parameter value.")]
	public static void Convert(double from, out CurveLocus to) => to = CurveLocus.FromParameter(from);

	[Merit(Merit.Fair)]
	[Explanation("Interprets the 2D point as an approximate curve position.")]
	public static void Convert(Point2d from, out CurveLocus to) => Convert(from.To3d(), out to);

	[Merit(Merit.Fair)]
	[Explanation("Interprets the point as an approximate curve position.")]
	public static void Convert(Point3d from, out CurveLocus to) => to = CurveLocus.FromPoint(from);
	#endregion

	#region SurfaceLocus
	/// <summary>
	/// The real part becomes u and the imaginary part v, so 2 + 3i gives the parameter pair (2, 3).
	/// </summary>
	[Merit(Merit.Direct)]
	[Explanation("Maps the real and imaginary components to surface (u,v) parameters.")]
	public static void Convert(Complex from, out SurfaceLocus to) => to = SurfaceLocus.FromIntrinsic(new Point2d(from.Real, from.Imaginary));

	[Merit(Merit.Direct)]
	[Explanation("Maps the (u,v) point to a surface locus value.")]
	public static void Convert(Point2d from, out SurfaceLocus to) => to = SurfaceLocus.FromIntrinsic(from);

	[Merit(Merit.Fair)]
	[Explanation("Interprets the point as an approximate surface position.")]
	public static void Convert(Point3d from, out SurfaceLocus to) => to = SurfaceLocus.FromPoint(from);
	#endregion
}
