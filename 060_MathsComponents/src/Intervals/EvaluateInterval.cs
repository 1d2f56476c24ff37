using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

/// <summary>
/// Evaluate an interval.
/// </summary>
[GrasshopperIO.IoId("00000000-9DB7-4068-BAB0-69DAE23B95C3")]
[Author("ObleDor")]
public sealed class EvaluateInterval : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="EvaluateInterval"/> class.
  /// </summary>
  public EvaluateInterval() : base(new Nomen("Evaluate Interval", "Convert between regular numbers and interval parameters.", "Vector", "Interval", 3)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public EvaluateInterval(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInterval("Interval", "In", "Interval to evaluate.", Access.Item).Set(new Interval(0.0, 1.0));
    inputs.AddNumber("Value", "Vl", "Numeric value.", Access.Item).Set(0.5);
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddNumber("Normalised Parameter", "Pn", "Interval parameter when treating the input value as a regular number.");
    outputs.AddNumber("Regular Number", "Rn", "Regular number when treating the input value as an interval parameter.");
  }

  /// <summary>
  /// Process data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Interval ivl);
    access.GetItem(1, out double num);

    // A regular number becomes a normalised parameter; for [0,10], 2.5 gives 0.25, and values
    // outside the interval fall below 0 or above 1.
    access.SetItem(0, ivl.NormalizedParameterAt(num));
    // A normalised parameter becomes a regular number; for [0,10], 0.25 gives 2.5.
    access.SetItem(1, ivl.ParameterAt(num));
  }
}
