/*
 * Gives a vector field with the direction of the first field and a length taken from the second
 * field's scalar value; the scalar value is that vector's length.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-2461-4a46-94ce-a3f0201b4187")]
  public class MagnitudeField : OperatorField
  {
    public MagnitudeField(Field field, Field magnitude) : base(false,
      field, magnitude)
    {
    }

    #region IO

    public MagnitudeField(IReader reader)
      : base(reader)
    {
    }

    #endregion

    public override FieldType Type => FieldType.Vector;
    public override string Name => "Vector Limit";

    public override double ScalarAt(Point3d point)
    {
      var vector = VectorAt(point);
      return vector.Length;
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var vector = this[0].VectorAt(point);
      // A vector that cannot be unitized is returned as it is.
      if (!vector.Unitize())
        return vector;
      var magnitude = this[1].ScalarAt(point);
      if (magnitude.Equals(0.0))
        return Vector3d.Zero;
      // For example, (3,0,4) with magnitude 2 becomes (1.2,0,1.6); a negative magnitude reverses
      // the direction.
      return magnitude * vector;
    }
  }
}
