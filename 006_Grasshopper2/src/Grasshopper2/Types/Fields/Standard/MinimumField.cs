/*
 * Combines two fields by taking their minimum at each point: the smaller scalar, and for vectors
 * whatever Arithmetic.Min returns. The field type follows the first field.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-3e2b-4eff-9083-806c3d6c7612")]
  public class MinimumField : OperatorField
  {
    public MinimumField(Field a, Field b) : base(false, a, b)
    {
    }

    #region IO

    public MinimumField(IReader reader)
      : base(reader)
    {
    }

    #endregion

    public override FieldType Type => this[0].Type;
    public override string Name => "Minimum";

    public override double ScalarAt(Point3d point)
    {
      // Both fields are sampled as scalars, whatever their own field type.
      var ascalar = this[0].ScalarAt(point);
      var bscalar = this[1].ScalarAt(point);
      return Math.Min(ascalar, bscalar);
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var avector = this[0].VectorAt(point);
      var bvector = this[1].VectorAt(point);
      return Arithmetic.Min(avector, bvector);
    }
  }
}
