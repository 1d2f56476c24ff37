using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

/// <summary>
/// Remap a number from the entire number line into an interval and back again using the logistic map.
/// </summary>
[GrasshopperIO.IoId("00000000-7d3c-4e3d-bca1-9bd9552dc50d")]
[Author("ObleDor")]
public sealed class BijectNumber : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="BijectNumber"/> class.
  /// </summary>
  public BijectNumber() : base(new Nomen("Biject Number", "Remap a number from the entire number line into a finite interval and back again using the Logistic map.", "Vector", "Interval", 5)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public BijectNumber(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Number", "Nm", "Number to biject, i.e. map both ways.", Access.Item).Set(10.0);
    inputs.AddInterval("Interval", "In", "Finite interval to map into and out of.", Access.Item).Set(new Interval(0.0, 1.0));
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddNumber("Onto", "On", "Number mapped onto the finite interval.");
    outputs.AddNumber("Back", "Ba", "Number mapped back to the infinite numberline.");
  }

  /// <summary>
  /// Process the data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out double num);
    access.GetItem(1, out Interval ivl);

    // Infinite inputs go straight to the interval ends, since the logistic map is not evaluated at
    // infinity.
    if (double.IsNegativeInfinity(num))
    {
      access.SetItem(0, ivl.T0);
    }
    else if (double.IsPositiveInfinity(num))
    {
      access.SetItem(0, ivl.T1);
    }
    else
    {
      double res = Maths.Logistic(num, 1.0, 0.1, 0.0);
      res = ivl.ParameterAt(res);
      // The result is kept strictly inside the interval by one floating-point step at each end, so
      // finite inputs never reach the limits that stand for infinity.
      res = res.Clip(ivl.Min.Next(), ivl.Max.Prev());

      access.SetItem(0, res);
    }

    // Inverse ...
    double par = ivl.NormalizedParameterAt(num);

    // A normalised parameter at or beyond either end has no finite logit, so it maps to the
    // matching infinity.
    if (par >= 1.0)
    {
      access.SetItem(1, double.PositiveInfinity);
      return;
    }

    if (par <= 0.0)
    {
      access.SetItem(1, double.NegativeInfinity);
      return;
    }

    double inv = Maths.Logit(par, 1.0, 0.1, 0.0);
    // Clipping to the largest finite doubles keeps parameters just inside the interval from
    // producing an infinite result.
    inv = inv.Clip(double.MinValue, double.MaxValue);
    access.SetItem(1, inv);
  }
}
