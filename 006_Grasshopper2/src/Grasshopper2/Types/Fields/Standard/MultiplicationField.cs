/*
 * Multiplies the first field by the second field's scalar value at each point. For vectors this
 * scales the first field's vector, so (1,2,0) times 3 gives (3,6,0). The field type follows the
 * first field.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-0241-43C9-A6A2-5EC10EA82BF1")]
  public class MultiplicationField : OperatorField
  {
    public MultiplicationField(Field a, Field b) : base(false, a, b)
    {
    }

    #region IO

    public MultiplicationField(IReader reader)
      : base(reader)
    {
    }

    #endregion

    public override FieldType Type => this[0].Type;
    public override string Name => "Multiplication";

    public override double ScalarAt(Point3d point)
    {
      var x = this[0].ScalarAt(point);
      var y = this[1].ScalarAt(point);
      return x * y;
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var x = this[0].VectorAt(point);
      var y = this[1].ScalarAt(point);

      return x * y;
    }
  }
}
