using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

/// <summary>
/// Create a sequence of consecutive intervals.
/// </summary>
[GrasshopperIO.IoId("00000000-1D90-4F6F-ADEE-1C29F50E9D17")]
[Author("ObleDor")]
public sealed class ConsecutiveIntervals : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="ConsecutiveIntervals"/> class.
  /// </summary>
  public ConsecutiveIntervals() : base(new Nomen("Consecutive Intervals", "Create a sequence of intervals using lengths.", "Vector", "Interval", 3)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public ConsecutiveIntervals(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Start", "St", "Start value of first interval.", Access.Item).Set(0.0);
    inputs.AddNumber("Lengths", "Ln", "Lenghts of intervals in sequence.", Access.Twig).Set(new double[]{ 1.0, 1.0, 2.0, -0.5 });
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInterval("Intervals", "In", "Consecutive intervals.", Access.Twig);
  }

  /// <summary>
  /// Process the data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    // Load input ...
    access.GetItem(0, out double start);
    access.GetTwig(1, out Twig<double> lengths);

    // Calculate intervals ...
    var intervals = new Interval[lengths.LeafCount];
    var nulls = new bool[lengths.LeafCount];
    double t0 = start;

    for (int i = 0; i < lengths.LeafCount; i++)
    {
      // A null length gives an unset interval and does not move the running start, so the next
      // interval starts where the last valid one ended.
      nulls[i] = lengths.NullAt(i);

      if (nulls[i])
      {
        intervals[i] = Interval.Unset;
      }
      else
      {
        intervals[i] = new Interval(t0, t0 + lengths[i].Item);
        // Each interval starts at the end of the one before; with start 0 and lengths 1, 1, 2,
        // -0.5 they are [0,1], [1,2], [2,4] and [4,3.5].
        t0 = intervals[i].T1;
      }
    }

    // Produce output ...
    access.SetTwig(0, (ITwig)Garden.TwigFromList(intervals, null, nulls));
  }
}
