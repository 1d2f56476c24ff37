using GrasshopperIO;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Parsing;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="ConstantScalarField"/> is a scalar field that is the same anywhere.
  /// </summary>
  [IoId("00000000-3125-454A-8B89-A08E909AA09D")]
  public class ConstantScalarField : ScalarField
  {
    /// <summary>
    /// Construct a <see cref="ConstantScalarField"/>.
    /// </summary>
    public ConstantScalarField(double scalar)
    {
      // The value is fixed at construction and returned for every point, so sampling never depends
      // on position.
      Constant = scalar;
    }
    
    /// <summary>
    /// Encode <see cref="ConstantScalarField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      // The key "Constant" must match the one read by the decoding constructor, or stored files
      // will not round-trip.
      writer.Number64("Constant", Constant);
    }

    /// <summary>
    /// Decode <see cref="ConstantScalarField"/> from a file.
    /// </summary>
    public ConstantScalarField(IReader reader)
    {
      Constant = reader.Number64("Constant");
    }

    /// <summary>
    /// Get the scalar.
    /// </summary>
    public double Constant { get; }

    /// <inheritdoc/>
    public override Vector3d AnalyticalGradientAt(Point3d point)
    {
      // A field with the same value everywhere has no change in any direction, so its gradient is
      // zero.
      return new Vector3d(0, 0, 0);
    }

    /// <inheritdoc/>
    public override string Name => "Constant Scalar";

    /// <inheritdoc/>
    public override string Format() => TypeAssistantServer.Find<double>().Format(Constant);
    
    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      // The point is ignored, since the field does not vary in space.
      return Constant;
    }
  }
}
