/*
 * Wraps another field and returns the absolute value of a scalar. For a vector, only the Z
 * component is made absolute. The type follows the wrapped field.
 */
using System;
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-ff2a-40fd-b57f-8a0b74ae11c2")]
  public class AbzoluteField : DerivedField
  {
    public AbzoluteField(Field underlying) : base(underlying) { }
    public AbzoluteField(IReader reader) : base(reader) { }
    public override FieldType Type => Underlying.Type;

    public override string Name
    {
      get
      {
        return "Abz(" + this.Underlying.Name + ")";
      }
    }

    public override double ScalarAt(Point3d point)
    {
      return Math.Abs(this.Underlying.ScalarAt(point));
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var vector = this.Underlying.VectorAt(point);
      // X and Y pass through unchanged, so (-1, 2, -3) becomes (-1, 2, 3).
      return new Vector3d(vector.X, vector.Y, Math.Abs(vector.Z));
    }
  }
}
