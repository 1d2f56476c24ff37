/*
 * Rounds another field's output to a fixed number of decimals. Scalars go through Math.Round,
 * vectors use a rounding extension, and the field reports its operand's type. The single operand
 * must not be null.
 */
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Fields.Standard;

[IoId("00000000-ad22-433c-a73c-777478063174")]
public class RoundingField : OperatorField
{
  public RoundingField(Field field, int decimals)
    : base(false, field) => Digits = decimals.Clip(0, 16);

  public RoundingField(GrasshopperIO.IReader reader)
    : base(reader) => Digits = reader.Integer32(nameof(Digits));

  public override void Store(GrasshopperIO.IWriter writer)
  {
    base.Store(writer);
    writer.Integer32(nameof(Digits), Digits);
  }

  public override FieldType Type => this[0].Type;

  public override string Name => "Rounding Field";

  public int Digits { get; }

  /// <summary>
  /// For example, with Digits 2, a value of 3.14159 becomes 3.14.
  /// </summary>
  public override double ScalarAt(Point3d point) =>
    Math.Round(this[0].ScalarAt(point), Digits);

  public override Vector3d VectorAt(Point3d point) =>
    this[0].VectorAt(point).Round(Digits);
}
