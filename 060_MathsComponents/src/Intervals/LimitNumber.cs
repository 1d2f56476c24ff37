/*
 * Clamps a number to an interval and reports whether clamping happened. When the number or the
 * interval cannot be used, the number passes through with a warning.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace MathsComponents.Intervals
{
  [IoId("00000000-a38d-4cef-9d60-4eba6139729c")]
  [Author("ObleDor")]
  public sealed class LimitNumber : Component
  {
    public LimitNumber() : base(new Nomen("Limit Number",
      "Limit a number to the interior of an interval.",
      "Vector", "Interval", 5, Rank.Normal))
    { }

    public LimitNumber(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Number", "Nm", "Number to limit.")
        .Set(1.5);
      inputs.AddInterval("Interval", "In", "Interval to limit to.")
        .Set(new Interval(0, 1));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Number", "Nm", "Limited number.");
      outputs.AddBoolean("Limited", "Lt", "True if the number fell outside of the interval and was limited.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out double number);
      _ = access.GetItem(1, out Interval domain);
      // RhinoMath.IsValidDouble rejects NaN, infinities and RhinoCommon's unset value. Such a
      // number is returned unchanged and reported as not limited.
      if (!RhinoMath.IsValidDouble(number))
      {
        access.AddWarning("Invalid number", $"The '{access.NameIn(0)}' input contains an invalid number which cannot be limited.");
        access.SetItem(0, number);
        access.SetItem(1, false);
        return;
      }
      // An invalid interval is handled the same way, and the number passes through untouched.
      if (!domain.IsValid)
      {
        access.AddWarning("Invalid interval", $"The '{access.NameIn(1)}' input contains an invalid interval which cannot be limited to.");
        access.SetItem(0, number);
        access.SetItem(1, false);
        return;
      }
      // Min and Max let a decreasing interval clamp the same way as its ascending form. With the
      // defaults, 1.5 against [0,1] becomes 1 and Limited is true. A number equal to either end
      // counts as inside and is not flagged.
      if (number < domain.Min)
      {
        access.SetItem(0, domain.Min);
        access.SetItem(1, true);
      }
      else if (number > domain.Max)
      {
        access.SetItem(0, domain.Max);
        access.SetItem(1, true);
      }
      else
      {
        access.SetItem(0, number);
        access.SetItem(1, false);
      }
    }
  }
}
