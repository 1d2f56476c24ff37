using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="ExponentiationField"/> is a field that is the exponent of two inner fields.
  /// </summary>
  [IoId("00000000-cfce-40a5-b2ce-de9853b30fd2")]
  public class ExponentiationField : OperatorField
  {
    /// <summary>
    /// Construct a <see cref="ExponentiationField"/>.
    /// </summary>
    public ExponentiationField(Field a, Field b)
      : base(false, a, b)
    { }

    /// <summary>
    /// Decode <see cref="ExponentiationField"/> from a file.
    /// </summary>
    public ExponentiationField(IReader reader)
      : base(reader)
    {
      // Nothing new to restore.
    }

    /// <inheritdoc/>
    public override FieldType Type => this[0].Type;

    /// <inheritdoc/>
    public override string Name => "Exponentiation";

    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      double a = this[0].ScalarAt(point);
      double b = this[1].ScalarAt(point);
      // Follows Math.Pow, so for example a negative base with a fractional exponent gives NaN.
      return Math.Pow(a, b);
    }

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      Vector3d a = this[0].VectorAt(point);
      double b = this[1].ScalarAt(point);
      return Arithmetic.Pow(a, b);
    }
  }
}
