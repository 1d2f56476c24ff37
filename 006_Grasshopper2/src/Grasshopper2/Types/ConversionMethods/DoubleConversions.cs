/*
 * Reduces many value types to a single double, each overload writing its result through an out
 * parameter and tagged with Merit and Explanation attributes. Most overloads take a measure of the
 * input: a length, a distance from the world origin, a colour channel or a surface area, while
 * Boolean, integer and complex inputs map more directly. FieldConversions reuses several of these
 * overloads, so changing a measure here also changes the matching constant scalar field. The Plane
 * alias is needed because System.Numerics, imported for Complex and BigInteger, declares its own
 * Plane type.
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
using Plane = Rhino.Geometry.Plane;

namespace Grasshopper2.Types.ConversionMethods;

public class DoubleConversions : ConversionRepository
{
	#region Boolean type
	[Merit(Merit.Fair)]
	[Explanation("Converts false to zero, true to one.")]
	public static void Convert(bool from, out double to) => to = from ? 1 : 0;
	#endregion

	#region Integer math type
	[Merit(Merit.Direct)]
	[Explanation("Converts the integer to a decimal number.")]
	public static void Convert(int from, out double to) => to = from;

	/// <summary>
	/// Values beyond 2^53 lose precision, and values outside the double range become infinity.
	/// </summary>
	[Merit(Merit.Direct)]
	[Explanation("Converts the integer to a decimal number.")]
	public static void Convert(BigInteger from, out double to) => to = (double)from;
	#endregion

	#region Some Rhino.Geometry types
	/// <summary>
	/// Rhino's Interval.Length is signed, so the decreasing interval [5, 2] gives -3 rather than 3.
	/// </summary>
	[Merit(Merit.Fair)]
	[Explanation("Measures the length of the interval.")]
	public static void Convert(Interval from, out double to) => to = from.Length; // Left as Rhino methods for now since they're clear and simple

	[Merit(Merit.Fair)]
	[Explanation("Converts the angle value into a number of degrees.")]
	public static void Convert(Angle from, out double to) => to = from.Degrees;
	#endregion

	#region Complex math type
	/// <summary>
	/// The imaginary part is dropped, so 3 + 4i gives 3, not the magnitude 5.
	/// </summary>
	[Merit(Merit.Direct)]
	[Explanation("Extracts the real component of a complex number.")]
	public static void Convert(Complex from, out double to) => to = from.Real;
	#endregion

	#region Color
	/// <summary>
	/// Eto colours are first turned into Colour, so both colour types share the luminance path
	/// below.
	/// </summary>
	[Merit(Merit.Plausible)]
	[Explanation("Measures the luminance value of the colour.")]
	public static void Convert(global::Eto.Drawing.Color from, out double to) => Convert(Colour.Colour.FromEto(from), out to);

	[Merit(Merit.Plausible)]
	[Explanation("Measures the luminance value of the colour.")]
	public static void Convert(Colour.Colour from, out double to)
	{
		// The channel index only has meaning after the switch to the Hsp space; index 2 is read
		// from that representation, not from the colour's original space.
		from = from.WithSpace(Colour.Space.Hsp);
		to = from[2];
	}
	#endregion

	#region Vector
	[Merit(Merit.Fair)]
	[Explanation("Measures the length of the vector.")]
	public static void Convert(Vector3d from, out double to) => to = from.Length; // Left as Rhino method for now since it's clear and simple
	#endregion

	#region 2D and 3D Points
	[Merit(Merit.Strange)]
	[Explanation("Measures the distance from the origin to the 2D point.")]
	public static void Convert(Point2d from, out double to) => to = from.DistanceTo(Point2d.Origin); // Left as Rhino method for now since it's clear and simple

	/// <summary>
	/// This is the distance from the world origin, so (3, 4, 0) gives 5.
	/// </summary>
	[Merit(Merit.Strange)]
	[Explanation("Measures the distance from the origin to the point.")]
	public static void Convert(Point3d from, out double to) => to = from.DistanceTo(Point3d.Origin); // Left as Rhino method for now since it's clear and simple
	#endregion

	#region Plane
	/// <summary>
	/// Only the origin is used; the plane's orientation has no effect on the result.
	/// </summary>
	[Merit(Merit.Weird)]
	[Explanation("Measures the distance from the world origin to the plane origin.")]
	public static void Convert(Plane from, out double to) => to = from.Origin.DistanceTo(Point3d.Origin); // Left as Rhino method for now since it's clear and simple
	#endregion

	#region Surfaces

	[Merit(Merit.Fair)]
	[Explanation("Measures the surface area of the sphere.")]
	public static void Convert(Sphere from, out double to) => to = from.Area();

	[Merit(Merit.Fair)]
	[Explanation("Measures the surface area of the box.")]
	public static void Convert(Box from, out double to) => to = from.Area;

	[Merit(Merit.Fair)]
	[Explanation("Measures the surface area of the tube.")]
	public static void Convert(Tube from, out double to) => to = from.Area;

	[Merit(Merit.Fair)]
	[Explanation("Measures the surface area of the surface.")]
	public static void Convert(Surface from, out double to)
	{
		var ams = AreaMassProperties.Compute(from);
		to = ams.Area;
	}
	#endregion

	#region Breps

	[Merit(Merit.Fair)]
	[Explanation("Measures the total surface area.")]
	public static void Convert(Brep from, out double to)
	{
		var ams = AreaMassProperties.Compute(from);
		to = ams.Area;
	}
	#endregion

	#region SubD

	[Merit(Merit.Fair)]
	[Explanation("Measures the surface area of the SubD.")]
	public static void Convert(SubD from, out double to)
	{
		// The SubD is meshed first, so the area is that of the generated mesh, an approximation of
		// the subdivision surface.
		var ams = AreaMassProperties.Compute(Mesh.CreateFromSubD(from));
		to = ams.Area;
	}
	#endregion

	#region Meshes

	[Merit(Merit.Fair)]
	[Explanation("Measures the surface area of the mesh.")]
	public static void Convert(Mesh from, out double to)
	{
		var ams = AreaMassProperties.Compute(from);
		to = ams.Area;
	}
	#endregion
}
