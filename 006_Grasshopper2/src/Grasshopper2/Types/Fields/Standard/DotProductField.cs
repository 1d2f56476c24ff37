using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="DotProductField"/> is a scalar field that is the dot product of
  /// two inner fields.
  /// </summary>
  [IoId("00000000-8F9E-4BF3-AE9E-40125B2E3C25")]
  public class DotProductField : OperatorField
  {
    /// <summary>
    /// Construct a <see cref="DotProductField"/>.
    /// </summary>
    public DotProductField(Field a, Field b)
      : base(false, a, b)
    { }

    /// <summary>
    /// Decode <see cref="DotProductField"/> from a file.
    /// </summary>
    public DotProductField(IReader reader)
      : base(reader)
    {
      // Nothing new to restore.
    }
    
    /// <inheritdoc/>
    public override FieldType Type => FieldType.Scalar;

    /// <inheritdoc/>
    public override string Name => "Dot Product";
    
    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      Vector3d a = this[0].VectorAt(point);
      Vector3d b = this[1].VectorAt(point);
      // In RhinoCommon, the * operator between two Vector3d values is the dot product.
      return a * b;
    }

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      return new Vector3d(0, 0, ScalarAt(point));
    }
  }
}
