using System;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// An abzolute field takes the absolute value of scalars, and only of the z-component of vectors, of an underlying field.
	/// </summary>
	[IoId("00000000-ff2a-40fd-b57f-8a0b74ae11c2")]
	public class AbzoluteField : DerivedField
	{
		/// <summary>
		/// Initialise an <see cref="AbzoluteField"/> from an underlying.
		/// </summary>
		/// <param name="underlying"></param>
		public AbzoluteField(Field underlying)
			: base(underlying)
		{
		}
		/// <summary>
		/// Deserialise an <see cref="AbzoluteField"/> from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public AbzoluteField(IReader reader)
			: base(reader)
		{
		}

		public override FieldType Type => Underlying.Type;
		/// <summary>
		/// Gets the name of this implementation, which is unique to all <see cref="Field"/> types.
		/// </summary>
		public override string Name => "Abz(" + Underlying.Name + ")";

		public override double ScalarAt(Point3d point)
		{
			return Math.Abs(Underlying.ScalarAt(point));
		}

		public override Vector3d VectorAt(Point3d point)
		{
			var v = Underlying.VectorAt(point);
			// Only Z is made positive. Since scalar fields expose their value as Z, this matches
			// the scalar result when the underlying field is scalar.
			return new Vector3d(v.X, v.Y, Math.Abs(v.Z));
		}
	}
}
