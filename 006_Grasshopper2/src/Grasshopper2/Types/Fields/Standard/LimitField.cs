/*
 * Clamps a field between two bounding fields evaluated at the same point. Scalars are clipped,
 * while vectors have only their length clipped and keep their direction.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-BC63-4FF1-ABC6-1C49D8EB1CB2")]
  public class LimitField : OperatorField
  {
    public LimitField(Field field, Field min, Field max) : base(false,
      field, min, max)
    {
    }

    #region IO

    public LimitField(IReader reader)
      : base(reader)
    {
    }

    #endregion

    public override FieldType Type => this[0].Type;
    public override string Name => "Limit";

    public override double ScalarAt(Point3d point)
    {
      var value = this[0].ScalarAt(point);
      var min = this[1].ScalarAt(point);
      var max = this[2].ScalarAt(point);
      // The two bounds are put in order first, so min and max fields that cross each other still
      // give a valid range.
      Maths.Sort(ref min, ref max);
      return value.Clip(min, max);
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var vector = this[0].VectorAt(point);
      var min = this[1].ScalarAt(point);
      var max = this[2].ScalarAt(point);
      Maths.Sort(ref min, ref max);

      var magnitude = vector.Length;
      // A zero vector has no direction to scale, so it stays zero even when min is above zero.
      if (magnitude.Equals(0.0))
        return Vector3d.Zero;

      // For example, a length of 5 with bounds 1 and 3 is scaled by 3/5 to a length of 3.
      if (magnitude < min)
        vector *= min / magnitude;
      else if (magnitude > max)
        vector *= max / magnitude;

      return vector;
    }
  }
}
