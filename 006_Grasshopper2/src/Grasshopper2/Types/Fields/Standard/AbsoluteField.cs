/*
 * Wraps another field and returns absolute values: the magnitude of a scalar, or the magnitude of
 * each vector component separately. It keeps the wrapped field's type.
 */
using System;
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-7335-4c96-b49f-2c820c11509b")]
  public class AbsoluteField : DerivedField
  {
    public AbsoluteField(Field underlying) : base(underlying) { }
    public AbsoluteField(IReader reader) : base(reader) { }
    public override FieldType Type => Underlying.Type;

    public override string Name
    {
      get
      {
        return "Abs(" + this.Underlying.Name + ")";
      }
    }

    public override double ScalarAt(Point3d point)
    {
      return Math.Abs(this.Underlying.ScalarAt(point));
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var vector = this.Underlying.VectorAt(point);
      // Each component is made non-negative on its own, so (-1, 2, -3) becomes (1, 2, 3).
      return new Vector3d(Math.Abs(vector.X), Math.Abs(vector.Y), Math.Abs(vector.Z));
    }
  }
}
