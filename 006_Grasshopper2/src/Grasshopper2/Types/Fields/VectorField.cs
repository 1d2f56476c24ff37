/*
 * Base for vector fields: the type is fixed to Vector, and the scalar value is the vector's
 * length.
 */
using System;

using GrasshopperIO;

using Rhino.Geometry;

namespace Grasshopper2.Types.Fields
{
  public abstract class VectorField : Field
  {

    public sealed override FieldType Type => FieldType.Vector;

    public sealed override double ScalarAt(Point3d point)
    {
      // For example, (3, 4, 0) gives 5.
      return VectorAt(point).Length;
    }
  }
}
