using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	#region ScalarField
	/// <summary>
	/// Defines a constant scalar field.
	/// </summary>
	[IoId("00000000-3125-454A-8B89-A08E909AA09D")]
	public class ConstantScalarField : ScalarField
	{
		/// <summary>
		/// Initialise a constant scalar field from the specified value.
		/// </summary>
		/// <param name="scalar"></param>
		public ConstantScalarField(double scalar)
		{
			Constant = scalar;
		}
		/// <summary>
		/// Serialise this field to the given serialised form.
		/// </summary>
		/// <param name="writer"></param>
		public override void Store(IWriter writer)
		{
			// Only the value is stored, so the type alone identifies this field.
			writer.Number64("Constant", this.Constant);
		}
		/// <summary>
		/// Deserialise a constant scalar field from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public ConstantScalarField(IReader reader)
		{
			Constant = reader.Number64("Constant");
		}
		/// <summary>
		/// The underlying constant.
		/// </summary>
		public double Constant { get; }

		/// <summary>
		/// Gets the human readable name for this field. This name should be unique to the implementation type.
		/// </summary>
		public override string Name => "Constant Scalar";

		/// <summary>
		/// Return a useful string representation of this instance.
		/// </summary>
		/// <returns></returns>
		public override string Format()
		{
			// Formatting is delegated to the registered double assistant so it matches how plain
			// numbers are shown.
			return Assistant.TypeAssistantServer.Find<double>().Format(Constant);
		}

		/// <summary>
		/// Solve the scalar value of this field at the specified spatial point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override double ScalarAt(Point3d point)
		{
			// This holds for every point. The operators rely on it when they fold constants by
			// sampling at the origin.
			return Constant;
		}
	}
	#endregion
}
