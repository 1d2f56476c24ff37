using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

/// <summary>
/// Test whether an interval includes a number.
/// </summary>
[GrasshopperIO.IoId("00000000-1459-4e13-8f4c-f17ac2967b7a")]
[Author("ObleDor")]
public sealed class ContainsNumber : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="ContainsNumber"/> class.
  /// </summary>
  public ContainsNumber() : base(new Nomen("Includes Number", "Test whether an interval includes a given number.", "Vector", "Interval", 1)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public ContainsNumber(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInterval("Interval", "In", "Interval for inclusion testing.", Access.Item).Set(new Interval(0.0, 1.0));
    inputs.AddNumber("Number", "Nm", "Number to test for inclusion.", Access.Item).Set(1.25);
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddBoolean("Contains", "Cn", "True if the interval includes the given number.");
    outputs.AddNumber("Deviation", "Dv", "Absolute difference between the number and its nearest value inside the interval.");
  }

  /// <summary>
  /// Process the data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Interval ivl);
    access.GetItem(1, out double num);

    // Numbers on either limit count as included, so their deviation is zero.
    if (ivl.IncludesParameter(num, false))
    {
      access.SetItem(0, true);
      access.SetItem(1, 0.0);
    }
    else
    {
      access.SetItem(0, false);
      // Outside the interval the nearest value is one of the two limits; for [0,1] and 1.25 the
      // deviation is 0.25.
      access.SetItem(1, Math.Min(Math.Abs(num - ivl.T0), Math.Abs(num - ivl.T1)));
    }
  }
}
