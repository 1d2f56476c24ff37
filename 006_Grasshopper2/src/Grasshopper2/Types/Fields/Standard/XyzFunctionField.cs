using System;
using System.Linq;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Functions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// Implementation of a field that yields values by sampling individual
  /// functions.
  /// </summary>
  [IoId("00000000-3C46-423C-B7D8-1AE0FD037922")]
  public class XyzFunctionField : Field
  {
    /// <summary>
    /// Constructs a new field from three functions.
    /// </summary>
    /// <param name="x">If null, a zero function is used.</param>
    /// <param name="y">If null, a zero function is used.</param>
    /// <param name="z">If null, a zero function is used.</param>
    /// <param name="scalar">True to create a scalar field.</param>
    public XyzFunctionField(Types.Functions.Function x, Types.Functions.Function y, Types.Functions.Function z, bool scalar)
    {
      // Casting 0 to Function gives a zero function, which stands in for any null argument.
      X = x ?? (Types.Functions.Function)0;
      Y = y ?? (Types.Functions.Function)0;
      Z = z ?? (Types.Functions.Function)0;
      IsScalar = scalar;
    }

    /// <summary>
    /// Reader constructor.
    /// </summary>
    public XyzFunctionField(IReader reader)
    {
      X = reader.Storable<Types.Functions.Function>("X");
      Y = reader.Storable<Types.Functions.Function>("Y");
      Z = reader.Storable<Types.Functions.Function>("Z");
      IsScalar = reader.Boolean("IsScalar");
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
      writer.Storable("X", X);
      writer.Storable("Y", Y);
      writer.Storable("Z", Z);
      writer.Boolean("IsScalar", IsScalar);
    }

    bool IsScalar { get; }

    /// <inheritdoc/>
    public override FieldType Type => IsScalar ? FieldType.Scalar : FieldType.Vector;

    /// <inheritdoc/>
    public override string Name => "XYZ Functions";

    /// <summary>
    /// X function.
    /// </summary>
    public Types.Functions.Function X { get; }

    /// <summary>
    /// Y function.
    /// </summary>
    public Types.Functions.Function Y { get; }

    /// <summary>
    /// Z function.
    /// </summary>
    public Types.Functions.Function Z { get; }

    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      if (IsScalar)
      {
        // Scalar mode samples each function at its own coordinate and adds the results,
        // f(x)+g(y)+h(z). With x=1, y=2, z=3 and the identity for all three, the sum is 6.
        double a = X.Y(point.X);
        double b = Y.Y(point.Y);
        double c = Z.Y(point.Z);
        return a + b + c;
      }
      // In vector mode the scalar is the Z component, not the vector length as in
      // XyzExpressionField.
      return VectorAt(point).Z;
    }

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      // Both methods test IsScalar before calling each other, so they never recurse endlessly.
      if (IsScalar)
        return new Vector3d(0, 0, ScalarAt(point));

      double vx = X.Y(point.X);
      double vy = Y.Y(point.Y);
      double vz = Z.Y(point.Z);
      return new Vector3d(vx, vy, vz);
    }

  }
}
