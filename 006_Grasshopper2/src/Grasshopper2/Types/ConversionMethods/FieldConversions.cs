/*
 * Wraps single values in constant fields: scalar results go into ConstantScalarField and vector
 * results into ConstantVectorField, each written through an out parameter with Merit and
 * Explanation attributes. Only the Boolean, integer, double and Vector3d overloads build the field
 * directly; the rest first convert the input with DoubleConversions, VectorConversions or
 * ViewConversions and then wrap that result. This keeps field values in step with the plain number
 * and vector conversions, so a change to how area, luminance or angles are measured there carries
 * over here. Which vector a Complex, tuple, point, plane or viewport yields is decided by those
 * other classes.
 */
using System.Numerics;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;
using Grasshopper2.Types.Colour;
using Eto.Drawing;
using Plane = Rhino.Geometry.Plane;

namespace Grasshopper2.Types.ConversionMethods;

public class FieldConversions : ConversionRepository
{
	#region boolean

	/// <summary>
	/// This is the same 0/1 mapping as the Boolean to double conversion, written inline rather than
	/// delegated.
	/// </summary>
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with value zero for false, one for true.")]
	public static void Convert(bool from, out Field to) => to = new ConstantScalarField(from ? 1 : 0);
	#endregion

	#region Integer math type
	[Merit(Merit.Direct)]
	[Explanation("Creates a scalar field with the integer as constant value.")]
	public static void Convert(int from, out Field to) => to = new ConstantScalarField(from);

	/// <summary>
	/// The cast to double rounds large values, so a BigInteger of 2^53 + 1 yields a field of 2^53;
	/// values outside the double range become infinity.
	/// </summary>
	[Merit(Merit.Direct)]
	[Explanation("Creates a scalar field with the integer as constant value.")]
	public static void Convert(BigInteger from, out Field to) => to = new ConstantScalarField((double)from);
	#endregion

	#region Rational math types
	[Merit(Merit.Direct)]
	[Explanation("Creates a scalar field with the number as constant value.")]
	public static void Convert(double from, out Field to) => to = new ConstantScalarField(from);
	#endregion

	#region Vector
	/// <summary>
	/// The vector is passed to the field as given; no normalisation is applied here.
	/// </summary>
	[Merit(Merit.Direct)]
	[Explanation("Creates a vector field with the vector as constant value.")]
	public static void Convert(Vector3d from, out Field to) => to = new ConstantVectorField(from);
	#endregion

	#region Intervals
	/// <summary>
	/// The interval length is reused from DoubleConversions, so a decreasing interval gives a
	/// negative constant.
	/// </summary>
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the length of the interval as constant value.")]
	public static void Convert(Interval from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}
	#endregion

	#region Angles
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the angle in degrees as constant value.")]
	public static void Convert(Angle from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}
	#endregion

	#region Color
	/// <summary>
	/// Both colour overloads reach the same luminance measure, because the Eto overload in
	/// DoubleConversions converts to Colour first.
	/// </summary>
	[Merit(Merit.Plausible)]
	[Explanation("Creates a scalar field with the luminance of the colour as constant value.")]
	public static void Convert(global::Eto.Drawing.Color from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}

	[Merit(Merit.Plausible)]
	[Explanation("Creates a scalar field with the luminance of the colour as constant value.")]
	public static void Convert(Colour.Colour from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}
	#endregion

	#region Complex math type
	[Merit(Merit.Direct)]
	[Explanation("Creates a vector field with the real and imaginary components as X and Y.")]
	public static void Convert(Complex from, out Field to)
	{
		VectorConversions.Convert(from, out Vector3d vector);
		to = new ConstantVectorField(vector);
	}
	#endregion

	#region Point ITuples
	/// <summary>
	/// The tuple is handed unchanged to VectorConversions, which decides how its elements become
	/// coordinates.
	/// </summary>
	[Merit(Merit.Fair)]
	[Explanation("Creates a vector field from coordinate tuples.")]
	public static void Convert(System.Runtime.CompilerServices.ITuple from, out Field to)
	{
		VectorConversions.Convert(from, out Vector3d vector);
		to = new ConstantVectorField(vector);
	}
	#endregion

	#region 2D and 3D Points
	[Merit(Merit.Direct)]
	[Explanation("Creates a vector field with the point coordinates as constant value.")]
	public static void Convert(Point2d from, out Field to)
	{
		VectorConversions.Convert(from, out Vector3d vector);
		to = new ConstantVectorField(vector);
	}

	[Merit(Merit.Direct)]
	[Explanation("Creates a vector field with the point coordinates as constant value.")]
	public static void Convert(Point3d from, out Field to)
	{
		VectorConversions.Convert(from, out Vector3d vector);
		to = new ConstantVectorField(vector);
	}
	#endregion

	#region Plane
	/// <summary>
	/// Only one vector reaches the field, so any other data held by the plane is dropped.
	/// </summary>
	[Merit(Merit.Fair)]
	[Explanation("Creates a vector field with the Z-axis of the plane as constant value.")]
	public static void Convert(Plane from, out Field to)
	{
		VectorConversions.Convert(from, out Vector3d vector);
		to = new ConstantVectorField(vector);
	}
	#endregion

	#region Viewports
	[Merit(Merit.Fair)]
	[Explanation("Creates a vector field with the camera direction of the view as constant value.")]
	public static void Convert(Rhino.DocObjects.ViewportInfo from, out Field to)
	{
		// ViewConversions reduces the viewport to a single Vector3d, which becomes the field's
		// constant value.
		ViewConversions.Convert(from, out Vector3d vector);
		to = new ConstantVectorField(vector);
	}
	#endregion

	#region Surfaces
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the surface area of the sphere as constant value.")]
	public static void Convert(Sphere from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}

	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the surface area of the box as constant value.")]
	public static void Convert(Box from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}

	/// <summary>
	/// The type is qualified as Shapes.Tube because this file imports no Shapes namespace; it
	/// resolves through the enclosing Grasshopper2.Types namespace.
	/// </summary>
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the surface area of the tube as constant value.")]
	public static void Convert(Shapes.Tube from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}

	/// <summary>
	/// The area comes from AreaMassProperties via DoubleConversions, so it matches the Surface to
	/// double conversion exactly.
	/// </summary>
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the surface area as constant value.")]
	public static void Convert(Surface from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}
	#endregion

	#region Breps
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the total surface area as constant value.")]
	public static void Convert(Brep from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}
	#endregion

	#region SubDs
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the surface area of the SubD as constant value.")]
	public static void Convert(SubD from, out Field to)
	{
		// The area comes from a mesh built from the SubD, so this constant is an approximation of
		// the subdivision surface area.
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}
	#endregion

	#region Meshes
	[Merit(Merit.Fair)]
	[Explanation("Creates a scalar field with the surface area of the mesh as constant value.")]
	public static void Convert(Mesh from, out Field to)
	{
		DoubleConversions.Convert(from, out double value);
		to = new ConstantScalarField(value);
	}
	#endregion
}
