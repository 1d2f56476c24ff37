/*
 * Base for scalar fields: it reports the Scalar type, derives VectorAt from ScalarAt, and has a
 * gradient hook that returns NaN unless a subclass overrides it.
 */
using System;

using GrasshopperIO;

using Rhino.Geometry;

namespace Grasshopper2.Types.Fields
{
  public abstract class ScalarField : Field
  {
    public override FieldType Type => FieldType.Scalar;

    public override Vector3d VectorAt(Point3d point)
    {
      // For example, a scalar value of 3 becomes the vector (0, 0, 3).
      return new Vector3d(0, 0, ScalarAt(point));
    }

    public virtual Vector3d AnalyticalGradientAt(Point3d point)
    {
      return new Vector3d(double.NaN, double.NaN, double.NaN);
    }
  }
}
