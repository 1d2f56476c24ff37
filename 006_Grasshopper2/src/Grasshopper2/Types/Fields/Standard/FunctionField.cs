/*
 * Passes another field through a function. Scalar values are mapped directly, while vectors keep
 * their direction and have only their length mapped. The result has the same field type as the
 * input.
 */
using System;
using Grasshopper2.Types.Functions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-d36a-4170-ab10-7563784d1f0b")]
  public class FunctionField : OperatorField
  {
    private readonly Function _function;
    public FunctionField(Field field, Function function) : base(false,
      field)
    {
      _function = function ?? throw new ArgumentNullException(nameof(function));
    }

    #region IO

    public FunctionField(IReader reader)
      : base(reader)
    {
      // The storage key is the field's own identifier, so renaming the field changes which key is
      // read and written.
      _function = reader.Storable<Function>(nameof(_function));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable(nameof(_function), _function);
    }

    #endregion

    public override FieldType Type => this[0].Type;
    public override string Name => "Function";

    public override double ScalarAt(Point3d point)
    {
      var value = this[0].ScalarAt(point);
      return _function.Y(value);
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var vector = this[0].VectorAt(point);
      var magnitude = vector.Length;
      // A vector that cannot be unitized is returned unchanged. Otherwise, with a function that
      // doubles its input, (0,3,4) has length 5 mapped to 10 and becomes (0,6,8).
      if (!vector.Unitize())
        return vector;
      return vector * _function.Y(magnitude);
    }
  }
}
