using System;

using Rhino.Geometry;

using Grasshopper2.Types.Fields;

using GrasshopperIO;

namespace Grasshopper2.Types.Shapes;


/// <summary>
/// Deform points by following a vector field.
/// </summary>
[IoId("00000000-14a9-45cd-b9f1-1ab8b22583ac")]
public sealed class FieldDeform : Deform
{
  /// <summary>
  /// Construct a deformation by translating across a Field.
  /// If field is null, identity is assumed.
  /// </summary>
  /// <param name="field"></param>
  /// <param name="distance">
  /// Control the distance by which to follow the vector field.
  /// The vector field is normalised before-hand, so the vector component is not considered, only the direction.
  /// </param>
  public FieldDeform(Field? field, double distance)
  {
    // A null field becomes a zero-vector field, which the morph treats as the identity.
    Field = field ?? Vector3d.Zero;
    Distance = distance;
  }

  public FieldDeform(IReader reader)
  {
    Field = reader.Storable<Field>("Field");
    Distance = reader.Number64("Distance");
  }

  public override void Store(IWriter writer)
  {
    writer.Storable("Field", Field);
    writer.Number64("Distance", Distance);
  }



  public override string ToString()
  {
    return "Field";
  }
  public override string ToStringDetails()
  {
    return Field.ToString();
  }



  public override bool IsValid(out string? reasonWhyNot)
  {
    // Infinity and NaN (a missing distance) are both allowed and select free stepping.
    reasonWhyNot = null;
    return true;
  }

  /// <summary>
  /// Field with valid input domain for function.
  /// If the vector at a point is (0,0,0), no kicking is done at all,
  /// so a vector field of "0" will equate to the identity transform.
  /// </summary>
  public Field Field { get; }
  /// <summary>
  /// Distance by which to follow vector field.
  /// </summary>
  public double Distance { get; }



  public override SpaceMorph CreateMorph()
  {
    return new FieldMorph(Field, Distance);
  }
  sealed class FieldMorph : SpaceMorph
  {
    readonly Field _field;
    readonly double _dx;

    public FieldMorph(Field field, double distance)
    {
      _field = field;
      _dx = distance;

      // Infinite ODE distance can be used to represent "need neither a step size nor a distance"
      // but here since we have specifically a field we want to use a free (variable) stepping method.
      // This is represented in the code with "nan".
      if (Double.IsInfinity(distance))
        _dx = Double.NaN;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      if (Double.IsNaN(_dx))
        return point + _field.VectorAt(point);

      // A zero distance skips tracing entirely, so the point returns unchanged.
      if (_dx == 0.0)
        return point;

      // The step is a tenth of the distance. For example, a distance of 5 gives 50 RK4 steps of
      // 0.5 each.
      return _field.Trace(point, 0.1 * _dx, _dx, DifferentialSolver.RungeKutta4).Last;
    }
  }
}
