using System;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// An addition field is the sum of its two child fields.
	/// </summary>
	[GrasshopperIO.IoId("00000000-57E0-4EFA-A630-6B503C906274")]
	public class AdditionField : OperatorField
	{
		/// <summary>
		/// Constructs a new addition field from its two child fields.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		public AdditionField(Field a, Field b) : base (false, a, b)
		{
		}

		/// <summary>
		/// Deserialises a new addition field from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public AdditionField(GrasshopperIO.IReader reader) : base (reader)
		{
		}

		/// <summary>
		/// Returns the output type of this field, which is the type of its first child field.
		/// </summary>
		public override FieldType Type => this[0].Type;
		/// <summary>
		/// Gets the human-readable name of this field.
		/// </summary>
		public override string Name => "Addition";

		/// <summary>
		/// Evaluates the sum of both fields at the given point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override double ScalarAt(Point3d point)
		{
			// The scalar views are added even when the children have mismatched types. Type
			// reports only the first child's type.
			var b = this[0].ScalarAt(point);
			var pow = this[1].ScalarAt(point);
			return b + pow;
		}
		/// <summary>
		/// Evaluates the sum of both fields at the given point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override Vector3d VectorAt(Point3d point)
		{
			var b = this[0].VectorAt(point);
			var pow = this[1].VectorAt(point);
			return b + pow;
		}
	}
}
