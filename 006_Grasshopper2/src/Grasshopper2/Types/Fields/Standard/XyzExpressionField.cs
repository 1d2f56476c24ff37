using System;
using System.Linq;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Functions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// Implementation of a field that yields values for pairs of expressions, one for each component of the value.
  /// </summary>
  [IoId("00000000-FC7D-4BE4-BD65-B57A6DAFF728")]
  public class XyzExpressionField : Field
  {
    /// <summary>
    /// Constructs a new vector field from three expressions.
    /// </summary>
    /// <param name="x">If null, <see cref="Expressions.Expression.Zero"/> is used.</param>
    /// <param name="y">If null, <see cref="Expressions.Expression.Zero"/> is used.</param>
    /// <param name="z">If null, <see cref="Expressions.Expression.Zero"/> is used.</param>
    public XyzExpressionField(Expressions.Expression x, Expressions.Expression y, Expressions.Expression z)
    {
      // A null expression is replaced by Zero, so evaluation never has to test the X, Y or Z
      // expressions for null.
      X = x ?? Expressions.Expression.Zero;
      Y = y ?? Expressions.Expression.Zero;
      Z = z ?? Expressions.Expression.Zero;
      IsScalar = false;
    }
    /// <summary>
    /// Constructs a new scalar field that operats on the Z-component of
    /// the input point.
    /// </summary>
    /// <param name="s">If null, <see cref="Expressions.Expression.Zero"/> is used.</param>
    public XyzExpressionField(Expressions.Expression s)
    {
      // In scalar mode only Z is used. X and Y are still set to Zero so that Store always writes
      // three expressions.
      X = Expressions.Expression.Zero;
      Y = Expressions.Expression.Zero;
      Z = s ?? Expressions.Expression.Zero;
      IsScalar = true;
    }
    /// <summary>
    /// Reader constructor.
    /// </summary>
    public XyzExpressionField(IReader reader)
    {
      // The keys and their meaning here must match Store, or files that are already saved will no
      // longer read back correctly.
      X = reader.Storable<Expressions.Expression>("X");
      Y = reader.Storable<Expressions.Expression>("Y");
      Z = reader.Storable<Expressions.Expression>("Z");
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
    public override string Name => "XYZ Expression";
    /// <summary>
    /// X expression.
    /// </summary>
    public Expressions.Expression X { get; }
    /// <summary>
    /// Y expression.
    /// </summary>
    public Expressions.Expression Y { get; }
    /// <summary>
    /// Z expression.
    /// </summary>
    public Expressions.Expression Z { get; }
    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      // Scalar mode evaluates Z with x, y and z bound to the point coordinates. A result that
      // cannot be turned into a number yields NaN.
      if (IsScalar)
      {
        Expressions.Resolver r = Expressions.Resolver.Empty;
        r = r.Append("x", point.X);
        r = r.Append("y", point.Y);
        r = r.Append("z", point.Z);

        if (NumberLikeData.ToDouble(Z.Evaluate(r), out double v))
          return v;
        return double.NaN;
      }
      // In vector mode the scalar is the vector length, so a vector of (3,4,0) gives 5.
      return VectorAt(point).Length;
    }
    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      // The scalar value goes into the Z component. ScalarAt never calls back here in scalar mode,
      // so the two methods cannot recurse.
      if (IsScalar)
        return new Vector3d(0, 0, ScalarAt(point));

      Expressions.Resolver r = Expressions.Resolver.Empty;
      r = r.Append("x", point.X);
      r = r.Append("y", point.Y);
      r = r.Append("z", point.Z);

      bool x = NumberLikeData.ToDouble(X.Evaluate(r), out double vx);
      bool y = NumberLikeData.ToDouble(Y.Evaluate(r), out double vy);
      bool z = NumberLikeData.ToDouble(Z.Evaluate(r), out double vz);

      // A component that cannot be converted becomes 0, whereas the scalar path returns NaN.
      if (!x)
        vx = 0;
      if (!y)
        vy = 0;
      if (!z)
        vz = 0;
      return new Vector3d(vx, vy, vz);
    }

  }
}
