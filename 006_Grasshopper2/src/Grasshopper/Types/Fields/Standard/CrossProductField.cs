using System;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// A cross product field is the cross product of the vectors of its two child fields.
	/// </summary>
	[GrasshopperIO.IoId("00000000-C8E2-4B1E-B621-E2D50740F532")]
	public class CrossProductField : OperatorField
	{
		/// <summary>
		/// Constructs a new cross product field from its two child fields.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		public CrossProductField(Field a, Field b) : base (false, a, b)
		{
		}

		/// <summary>
		/// Deserialises a new cross product field from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public CrossProductField(GrasshopperIO.IReader reader) : base (reader)
		{
		}

		/// <summary>
		/// Returns the output type of this field, which is fixed to <see cref="FieldType.Vector"/>.
		/// </summary>
		public override FieldType Type => FieldType.Vector;
		/// <summary>
		/// Gets the human-readable name of this field.
		/// </summary>
		public override string Name => "Cross Product";

		/// <summary>
		/// Evaluates the length of the cross product of both fields at the given point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override double ScalarAt(Point3d point)
		{
			// This matches the VectorField convention that the scalar view is the vector length.
			return VectorAt(point).Length;
		}
		/// <summary>
		/// Evaluates the cross product of both fields at the given point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override Vector3d VectorAt(Point3d point)
		{
			// Scalar children take part as (0, 0, s). Two scalar inputs are parallel, so their
			// cross product is zero.
			var b = this[0].VectorAt(point);
			var pow = this[1].VectorAt(point);
			return Vector3d.CrossProduct(b, pow);
		}
	}
}
