/*
 * Wraps a float clamped to the range 0 to 1. It converts implicitly to and from float and double,
 * and prints as a percentage with two decimals.
 */
namespace Rhino.Toolbars.IO.Legacy
{
  public readonly record struct LegacyPercent
  {
    private float Value { get; }

    public LegacyPercent(float valueAsPercent)
    {
      // 1.5 becomes 1, -0.2 becomes 0 and 0.25 stays 0.25, which ToString shows as 25.00 %.
      Value = valueAsPercent > 1 ? 1 : valueAsPercent < 0 ? 0 : valueAsPercent;
    }
    public static implicit operator float(LegacyPercent p) => p.Value;
    public static implicit operator double(LegacyPercent p) => p.Value;
    public static implicit operator LegacyPercent(float f) => new LegacyPercent(f);
    public static implicit operator LegacyPercent(double d) => new LegacyPercent((float)d);
    public override string ToString() => $"{Value * 100:0.00} %";
  }
}
