/*
 * Decides whether two numbers are nearly equal by two separate tests and outputs each test and
 * their OR. One test counts the steps between the two values from the NumbersBetween extension.
 * The other checks whether their gap is within a fraction of the larger magnitude. Missing inputs
 * and non-finite values short-circuit to fixed answers before either test runs.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

namespace MathsComponents.Operators
{
  [IoId("00000000-B4B3-4651-8C82-4DF0C7F1B9BA")]
  [Author("ObleDor")]
  public sealed class Similarity : Component
  {
    public Similarity()
     : base(new Nomen("Number Similarity", "Test two numbers for approximate equality.", "Maths", "Operator", 60, Rank.Normal, "eq1"))
    {
    }

    public Similarity(IReader reader)
     : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Value A", "A", "First number for similarity comparison.", Access.Item, Requirement.MustExist);
      inputs.AddNumber("Value B", "B", "Second number for similarity comparison.", Access.Item, Requirement.MustExist);
      // The discrete threshold defaults to 100 and is compared against the NumbersBetween count.
      inputs.AddInteger("Discrete Threshold", "Dt", "Allowed discrete steps between numbers.", new UiInteger(100, 1, 1000), Access.Item);
      inputs.AddNumber("Relative Threshold", "Rt", "Allowed relative distance between numbers as a factor of the biggest number.", new UiNumber(3, 0.01m, 0, 1), Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Combined Similarity", "Cs", "True if the values are similar within either the relative or the discrete thresholds. QQ", Access.Item);
      outputs.AddBoolean("Discrete Similarity", "Ds", "True if the values are similar within the discrete threshold. QQ", Access.Item);
      outputs.AddBoolean("Relative Similarity", "Rs", "True if the values are similar within the relative threshold. QQ", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      // The validity flags are kept instead of returning at once, so a missing number still yields
      // false on all three outputs.
      bool aValid = access.GetItem(0, out double a);
      bool bValid = access.GetItem(1, out double b);

      access.GetItem(2, out int discrete);
      access.GetItem(3, out double relative);

      if (!aValid || !bValid)
      {
        access.SetItem(0, false);
        access.SetItem(1, false);
        access.SetItem(2, false);
        return;
      }

      // double.Equals treats NaN as equal to NaN and an infinity as equal to itself. Such pairs
      // are reported similar here, before the non-finite check can reject them.
      if (a.Equals(b))
      {
        access.SetItem(0, true);
        access.SetItem(1, true);
        access.SetItem(2, true);
        return;
      }

      // Any remaining NaN or infinity makes both tests meaningless, so all three outputs are
      // false.
      if (double.IsNaN(a) || double.IsNaN(b) || double.IsInfinity(a) || double.IsInfinity(b))
      {
        access.SetItem(0, false);
        access.SetItem(1, false);
        access.SetItem(2, false);
        return;
      }

      // The threshold's absolute value is used, so a negative integer acts like its positive
      // counterpart.
      var discreteEqual = a.NumbersBetween(b) <= (ulong)Math.Abs(discrete);
      var relativeEqual = RelativelyEqual(a, b, relative);

      access.SetItem(0, discreteEqual || relativeEqual);
      access.SetItem(1, discreteEqual);
      access.SetItem(2, relativeEqual);
    }

    private static bool RelativelyEqual(double a, double b, double relative)
    {
      // The allowed gap grows with the larger magnitude, e.g. a = 100, b = 97, relative = 0.03
      // gives 3 >= 3, which is true. With 1 and 0.97 the same factor allows only 0.03.
      return (Math.Max(Math.Abs(a), Math.Abs(b)) * relative) >= Math.Abs(a - b);
    }
  }
}
