using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// Describes a vector field which is composed of three seperate scalar fields in the x, y and z axii.
	/// </summary>
	[IoId("00000000-bb74-49ef-bf1f-d89b3ffe2d6b")]
	public class CartesianField : VectorField
	{
		/// <summary>
		/// Initialise a <see cref="CartesianField"/> from the given x, y and z fields.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		public CartesianField(Field x, Field y, Field z)
		{
			// A missing component becomes a zero scalar constant through the implicit double
			// conversion, so VectorAt never has a null child.
			X = x ?? 0d;
			Y = y ?? 0d;
			Z = z ?? 0d;
		}
		/// <summary>
		/// Deserialise a <see cref="CartesianField"/> from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public CartesianField(IReader reader)
		{
			X = reader.Storable<Field>("X");
			Y = reader.Storable<Field>("Y");
			Z = reader.Storable<Field>("Z");
		}
		/// <summary>
		/// Serialise a <see cref="CartesianField"/> to the given serialised form.
		/// </summary>
		/// <param name="writer"></param>
		public override void Store(IWriter writer)
		{
			writer.Storable("X", X);
			writer.Storable("Y", Y);
			writer.Storable("Z", Z);
		}

		/// <summary>
		/// Gets the human readable name for this field type.
		/// </summary>
		public override string Name => "Cartesian";
		/// <summary>
		/// Gets the input X field.
		/// </summary>
		public Field X { get; }
		/// <summary>
		/// Gets the input Y field.
		/// </summary>
		public Field Y { get; }
		/// <summary>
		/// Gets the input Z field.
		/// </summary>
		public Field Z { get; }

		/// <summary>
		/// Solve the vectorial value of this field at the specified spatial point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override Vector3d VectorAt(Point3d point)
		{
			// Each axis uses only the scalar view of its child field, so a vector child
			// contributes its length.
			var vx = X.ScalarAt(point);
			var vy = Y.ScalarAt(point);
			var vz = Z.ScalarAt(point);
			return new Vector3d(vx, vy, vz);
		}
	}
}
