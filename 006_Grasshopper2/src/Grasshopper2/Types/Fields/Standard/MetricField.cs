/*
 * Turns any field into a scalar field whose value is the length of that field's vector, so (3,0,4)
 * gives 5. Vector queries pass straight through to the underlying field.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-6ab0-4206-b23f-4b4f51fd1ac5")]
  public class MetricField : OperatorField
  {
    public MetricField(Field field) : base(false, field)
    {
    }

    #region IO

    public MetricField(IReader reader)
      : base(reader)
    {
    }

    #endregion

    public override FieldType Type => FieldType.Scalar;
    public override string Name => "Length Metric";

    public override double ScalarAt(Point3d point)
    {
      var vector = this[0].VectorAt(point);
      return vector.Length;
    }

    public override Vector3d VectorAt(Point3d point) => this[0].VectorAt(point);
  }
}
