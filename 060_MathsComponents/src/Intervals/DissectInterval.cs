using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

/// <summary>
/// Dissect intervals into their lower and upper limits.
/// </summary>
[GrasshopperIO.IoId("00000000-CD12-404A-93FC-BFCDF6A95769")]
[Author("ObleDor")]
public sealed class DissectInterval : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="DissectInterval"/> class.
  /// </summary>
  public DissectInterval() : base(new Nomen("Dissect Interval", "Dissect an interval into its lower and upper limits.", "Vector", "Interval", 0)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public DissectInterval(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInterval("Interval", "In", "Numeric interval to dissect.", Access.Item).Set(new Interval(0.0, 1.0));
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddNumber("Interval Start", "T0", "Interval start value.");
    outputs.AddNumber("Interval End", "T1", "Interval end value.");
    outputs.AddNumber("Interval Length", "Le", "Signed interval length.");
  }

  /// <summary>
  /// Process data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Interval ivl);

    access.SetItem(0, ivl.T0);
    access.SetItem(1, ivl.T1);
    // Length is T1 minus T0, so it is negative for a decreasing interval.
    access.SetItem(2, ivl.Length);
  }
}
