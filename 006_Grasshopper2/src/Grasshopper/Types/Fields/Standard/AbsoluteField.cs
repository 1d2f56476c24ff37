using System;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// An absolute field is the absolute value of the values of an underlying field.
	/// </summary>
	[IoId("00000000-7335-4c96-b49f-2c820c11509b")]
	public class AbsoluteField : DerivedField
	{
		/// <summary>
		/// Initialise an <see cref="AbsoluteField"/> from an underlying.
		/// </summary>
		/// <param name="underlying"></param>
		public AbsoluteField(Field underlying)
			: base(underlying)
		{
		}
		/// <summary>
		/// Deserialise an <see cref="AbsoluteField"/> from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public AbsoluteField(IReader reader)
			: base(reader)
		{
		}

		/// <summary>
		/// Both views pass through, so the type follows the underlying field.
		/// </summary>
		public override FieldType Type => Underlying.Type;
		/// <summary>
		/// Gets the name of this implementation, which is unique to all <see cref="Field"/> types.
		/// </summary>
		public override string Name => "Abs(" + Underlying.Name + ")";

		public override double ScalarAt(Point3d point)
		{
			return Math.Abs(Underlying.ScalarAt(point));
		}

		public override Vector3d VectorAt(Point3d point)
		{
			var v = Underlying.VectorAt(point);
			// Each component is made positive on its own. This is not the length, so (-3, 4, 0)
			// becomes (3, 4, 0).
			return new Vector3d(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
		}
	}
}
