using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// Defines a constant vector field.
	/// </summary>
	[IoId("00000000-410C-437A-8A3D-262AC9BF3701")]
	public class ConstantVectorField : VectorField
	{
		/// <summary>
		/// Initialise a constant vector field from the specified value.
		/// </summary>
		/// <param name="vector"></param>
		public ConstantVectorField(Vector3d vector)
		{
			Constant = vector;
		}

		/// <summary>
		/// The underlying constant.
		/// </summary>
		public Vector3d Constant { get; }
		/// <summary>
		/// Returns the constant vector regardless of the point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override Vector3d VectorAt(Point3d point)
		{
			// This holds for every point. The operators rely on it when they fold constants by
			// sampling at the origin.
			return Constant;
		}
		/// <summary>
		/// Gets the human readable name for this field. This name should be unique to the implementation type.
		/// </summary>
		public override string Name => "Constant Vector";
		/// <summary>
		/// Return a useful string representation of this instance.
		/// </summary>
		/// <returns></returns>
		public override string Format()
		{
			// Formatting is delegated to the registered vector assistant so constants read like
			// plain vectors.
			return Assistant.TypeAssistantServer.Find<Vector3d>().Format(Constant);
		}
		/// <summary>
		/// Serialise this field to the given serialised form.
		/// </summary>
		/// <param name="writer"></param>
		public override void Store(IWriter writer)
		{
			writer.Vector3d("Constant", Constant);
		}
		/// <summary>
		/// Deserialise a constant vector field from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public ConstantVectorField(IReader reader)
		{
			Constant = reader.Vector3d("Constant");
		}
	}
}
