/*
 * Combines two fields by taking their maximum at each point: the larger scalar, and for vectors
 * whatever Arithmetic.Max returns. The field type follows the first field.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-211c-4102-bbe3-01c9cff42eac")]
  public class MaximumField : OperatorField
  {
    public MaximumField(Field a, Field b) : base(false, a, b)
    {
    }

    #region IO

    public MaximumField(IReader reader)
      : base(reader)
    {
    }

    #endregion

    public override FieldType Type => this[0].Type;
    public override string Name => "Maximum";

    public override double ScalarAt(Point3d point)
    {
      // Both fields are sampled as scalars, whatever their own field type.
      var ascalar = this[0].ScalarAt(point);
      var bscalar = this[1].ScalarAt(point);
      return Math.Max(ascalar, bscalar);
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var avector = this[0].VectorAt(point);
      var bvector = this[1].VectorAt(point);
      return Arithmetic.Max(avector, bvector);
    }
  }
}
