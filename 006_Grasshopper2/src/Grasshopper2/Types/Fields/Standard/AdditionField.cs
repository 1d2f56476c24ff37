/*
 * Adds two operand fields point by point: both are evaluated at the same point, and their scalars
 * or their vectors are summed, depending on which method the caller uses.
 */
using System;

using Rhino.Geometry;

using Grasshopper2.Types.Fields;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-57E0-4EFA-A630-6B503C906274")]
  public class AdditionField : OperatorField
  {
    public AdditionField(Field a, Field b)
      : base(false, a, b)
    { }

    /// <inheritdoc />
    public AdditionField(IReader reader) : base(reader)
    { }

    /// <summary>
    /// The result type comes from the first operand only. The second operand is not checked against
    /// it.
    /// </summary>
    public override FieldType Type => this[0].Type;

    public override string Name => "Addition";

    public override double ScalarAt(Point3d point)
    {
      var a0 = this[0].ScalarAt(point);
      var a1 = this[1].ScalarAt(point);
      return a0 + a1;
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var a0 = this[0].VectorAt(point);
      var a1 = this[1].VectorAt(point);
      return a0 + a1;
    }
  }
}
