/*
 * Scalar field that measures, at each point, the angle between the vector values of two operand
 * fields. The result is given in the unit chosen by AngleKind, which is stored after the operands.
 */
using System;

using Rhino.Geometry;

using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Parsing;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-BBE6-4AF8-8EB4-1ECFFD63F3BD")]
  public class AngleField : OperatorField
  {
    public AngleField(Field a, Field b, AngleKind angleKind)
      : base(false, a, b)
    {
      AngleKind = angleKind;
    }

    /// <inheritdoc />
    public AngleField(IReader reader) : base(reader)
    {
      AngleKind = (AngleKind)reader.Integer32("AngleKind");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("AngleKind", (int)this.AngleKind);
    }

    public override FieldType Type => FieldType.Scalar;

    public override string Name => "Vector Angle";

    public AngleKind AngleKind { get; }
    public override double ScalarAt(Point3d point)
    {
      var a = this[0].VectorAt(point);
      var b = this[1].VectorAt(point);

      // VectorAngle returns radians, so each case below converts from radians. A kind that has no
      // case here leaves the value in radians.
      var angle = Vector3d.VectorAngle(a, b);

      switch (AngleKind)
      {
        case AngleKind.Degree:
        case AngleKind.Seximal:
          // For example, a right angle of π/2 radians gives 90.
          angle *= 180.0 / Math.PI;
          break;
        case AngleKind.Turn:
          // For example, a right angle gives 0.25 of a turn.
          angle *= 1.0 / (2.0 * Math.PI);
          break;
        case AngleKind.Grade:
          angle = Angle.FromRadians(angle).Grade;
          break;
        case AngleKind.Spread:
          angle = Angle.FromRadians(angle).Spread;
          break;
      }

      return angle;
    }

    public override Vector3d VectorAt(Point3d point)
    {
      // The angle is carried in the Z component, the same way ScalarField exposes a scalar as a
      // vector.
      return new Vector3d(0, 0, ScalarAt(point));
    }
  }
}
