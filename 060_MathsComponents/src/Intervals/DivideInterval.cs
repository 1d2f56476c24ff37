using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

/// <summary>
/// Divide an interval into sub-intervals.
/// </summary>
[GrasshopperIO.IoId("00000000-8C44-424B-BAA6-104432354047")]
[Author("ObleDor")]
public sealed class DivideInterval : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="DivideInterval"/> class.
  /// </summary>
  public DivideInterval() : base(new Nomen("Divide Interval", "Divide an interval into sub-intervals.", "Vector", "Interval", 3)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public DivideInterval(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInterval("Interval", "In", "Interval to divide.", Access.Item).Set(new Interval(0.0, 10.0));
    inputs.AddInteger("Count", "Cn", "Number of equal length sub-intervals to be created.", new UiInteger(10, 1, 100));
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInterval("Intervals", "Si", "Consecutive sub-intervals.", Access.Twig);
  }

  /// <summary>
  /// Process data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Interval ivl);
    access.GetItem(1, out int count);

    // count sub-intervals need count + 1 limits; [0,10] with 10 gives limits 0, 1, ..., 10.
    double[] vals = ivl.T0.ArrayTo(ivl.T1, count);
    var outs = new Interval[vals.Length - 1];

    // Neighbouring limits pair up, so the sub-intervals keep the direction of the input interval.
    for (int i = 0; i < vals.Length - 1; i++)
    {
      outs[i] = new Interval(vals[i], vals[i + 1]);
    }

    access.SetTwig(0, outs);
  }
}
