using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

/// <summary>
/// Classify an interval.
/// </summary>
[GrasshopperIO.IoId("00000000-EA05-48D8-89C4-6A02EE9EBA3A")]
[Author("ObleDor")]
public sealed class ClassifyInterval : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="ClassifyInterval"/> class.
  /// </summary>
  public ClassifyInterval() : base(new Nomen("Classify Interval", "Determine certain properties of an interval.", "Vector", "Interval", 1)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public ClassifyInterval(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's typed input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInterval("Interval", "In", "Numeric interval to analyse.", Access.Item).Set(new Interval(0.0, 1.0));
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddBoolean("Valid", "Ok", "Interval validity.");
    outputs.AddBoolean("Singleton", "Si", "Singleton intervals have zero length.");
    outputs.AddBoolean("Increasing", "In", "Increasing intervals have positive length.");
    outputs.AddBoolean("Decreasing", "De", "Decreasing intervals have negative length.");
    outputs.AddBoolean("Infinite", "To", "Infinite intervals have infinite length, but need not cover the entire number line.");
  }

  /// <summary>
  /// Process the data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Interval ivl);

    access.SetItem(0, ivl.IsValid);
    access.SetItem(1, ivl.IsSingleton);
    access.SetItem(2, ivl.IsIncreasing);
    access.SetItem(3, ivl.IsDecreasing);

    // One infinite end makes the interval infinite, even when the other end is finite.
    if (double.IsInfinity(ivl.T0) || double.IsInfinity(ivl.T1))
    {
      access.SetItem(4, true);
    }
    else
    {
      access.SetItem(4, false);
    }
  }
}
