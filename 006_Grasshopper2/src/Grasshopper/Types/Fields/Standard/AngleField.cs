using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.Types.Numeric;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// The angle field transforms incoming vector fields into their angular difference.
	/// </summary>
	[IoId("00000000-BBE6-4AF8-8EB4-1ECFFD63F3BD")]
	public class AngleField : OperatorField
	{
		/// <summary>
		/// Constructs a new angle field from its two child fields.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="angleKind"></param>
		public AngleField(Field a, Field b, AngleKind angleKind) : base(false, a, b)
		{
			AngleKind = angleKind;
		}

		/// <summary>
		/// Deserialises a new angle field from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public AngleField(IReader reader) : base(reader)
		{
			// The stored integer is cast back without a range check, and an unknown kind falls
			// through the switch as radians.
			AngleKind = (AngleKind) reader.Integer32("AngleKind");
		}
		/// <summary>
		/// Serialises an angle field into its serialised form.
		/// </summary>
		/// <param name="writer"></param>
		public override void Store(IWriter writer)
		{
			base.Store(writer);
			writer.Integer32("AngleKind", (int) AngleKind);
		}

		/// <summary>
		/// Returns the output type of this field, which is scalar.
		/// </summary>
		public override FieldType Type => FieldType.Scalar;
		/// <summary>
		/// The name of this field.
		/// </summary>
		public override string Name => "Vector Angle";

		/// <summary>
		/// The output angle kind.
		/// </summary>
		public AngleKind AngleKind { get; }

		/// <summary>
		/// Evaluates the angle between the two child fields at the given point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override double ScalarAt(Point3d point)
		{
			var a = this[0].VectorAt(point);
			var b = this[1].VectorAt(point);
			var s = Vector3d.VectorAngle(a, b);
			switch (AngleKind)
			{
				case AngleKind.Degree:
				// Seximal is converted with the same factor as degrees.
				case AngleKind.Seximal:
					s *= 180.0 / Math.PI;
					break;
				case AngleKind.Turn:
					s /= 2 * Math.PI;
					break;
				case AngleKind.Grade:
					s = Angle.FromRadians(s).Grade;
					break;
				case AngleKind.Spread:
					s = Angle.FromRadians(s).Spread;
					break;
				case AngleKind.Radian:
					break;
			}
			return s;
		}
		/// <summary>
		/// Returns the scalar angle as the z-component of a vector.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override Vector3d VectorAt(Point3d point)
		{
			// Mirrors ScalarField, so the angle is carried in Z.
			return new Vector3d(0, 0, ScalarAt(point));
		}
	}
}
