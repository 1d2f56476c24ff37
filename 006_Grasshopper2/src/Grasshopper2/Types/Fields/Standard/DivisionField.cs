using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="DivisionField"/> is a field that is the ratio of two inner fields.
  /// </summary>
  [IoId("00000000-63D1-4E54-92FC-181532615760")]
  public class DivisionField : OperatorField
  {
    /// <summary>
    /// Construct a <see cref="DivisionField"/>.
    /// </summary>
    public DivisionField(Field a, Field b)
      : base(false, a, b)
    { }

    /// <summary>
    /// Decode <see cref="DivisionField"/> from a file.
    /// </summary>
    public DivisionField(IReader reader)
      : base(reader)
    {
      // Nothing new to restore.
    }

    /// <inheritdoc/>
    public override FieldType Type => this[0].Type;

    /// <inheritdoc/>
    public override string Name => "Division";
    
    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      double a = this[0].ScalarAt(point);
      double b = this[1].ScalarAt(point);
      // Follows IEEE division, so a zero divisor gives an infinity or NaN rather than an
      // exception.
      return a / b;
    }
    
    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      Vector3d a = this[0].VectorAt(point);
      double b = this[1].ScalarAt(point);
      // A vector numerator is divided by the second field's scalar value.
      return a / b;
    }
  }
}
