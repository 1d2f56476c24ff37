/*
 * Gives the type assistant system its rules for comparing, keying, validating, describing,
 * formatting and parsing Angle values. Equality and ordering defer to Angle's own Equals and
 * CompareTo. Text keys carry an "angle:" prefix and the radian value. Test reports why a value is
 * invalid. Parse accepts only what Angle.TryParse accepts.
 */
using Grasshopper.Data;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Numeric;
using Prose;
using System;

namespace Grasshopper.Types.Assistants
{
  /// <summary>
  /// Assistant for the Angle type.
  /// </summary>
  public sealed class AngleTypeAssistant : TypeAssistant<Angle>
  {
    /// <inheritdoc />
    public AngleTypeAssistant() : base(nameof(Angle)) { }

    /// <inheritdoc />
    public override bool Same(Angle a, Angle b) => a.Equals(b);

    /// <inheritdoc />
    public override int Sort(Angle a, Angle b) => a.CompareTo(b);

    /// <inheritdoc />
    public override Text Text(Angle instance) => Prose.Text.Create("angle:", instance.Radians);

    /// <inheritdoc />
    public override Angle Copy(Angle instance) => instance;

    /// <inheritdoc />
    public override bool Test(Angle instance, out string invalidReason)
    {
      // NaN is checked on AngleValue, while infinity is checked on Radians, so the two tests read
      // different members.
      if (DoubleTypeAssistant.IsNaN(instance.AngleValue))
      {
        invalidReason = "Angle value is unset: NaN";
      }
      else if (double.IsInfinity(instance.Radians))
      {
        if (double.IsPositiveInfinity(instance.Radians))
        {
          invalidReason = "Angle value is infinite: +∞";
        }
        else
        {
          invalidReason = "Angle value is infinite: -∞";
        }
      }
      else
      {
        invalidReason = null;
        return true;
      }
      return false;
    }

    /// <inheritdoc />
    public override string DescribePrimary(Pear<Angle> pear)
    {
      if (pear.Item.Kind == AngleKind.Degree)
      {
        return pear.Item.ToString();
      }
      else
      {
        // For any kind other than Degree, the text is the angle itself followed by the same angle
        // rebuilt from its degrees, in parentheses.
        return String.Format("{0} ({1})", pear.Item, Angle.FromDegrees(pear.Item.Degrees));
      }
    }

    /// <inheritdoc />
    public override string DescribeSecondary(Pear<Angle> pear)
    {
      return pear.Item.Kind.ToString();
    }

    /// <inheritdoc />
    public override string Format(Angle instance)
    {
      return instance.ToString();
    }

    /// <inheritdoc />
    public override bool Parse(string text, out Angle instance, out ParseFailure failure)
    {
      // Failure is cleared first so that a successful parse returns with it null.
      failure = null;
      // from scratch
      if (Angle.TryParse(text, out instance))
      {
        return true;
      }
      failure = ParseFromScratchFailure;
      return false;
    }
  }
}
