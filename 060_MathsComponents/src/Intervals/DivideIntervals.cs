using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

/// <summary>
/// Divide two intervals into sub-intervals.
/// </summary>
[GrasshopperIO.IoId("00000000-9518-493A-9F46-06CB2FEAA105")]
[Author("ObleDor")]
public sealed class DivideIntervals : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="DivideIntervals"/> class.
  /// </summary>
  public DivideIntervals() : base(new Nomen("Divide Intervals", "Divide two intervals into sub-intervals.", "Vector", "Interval", 3)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public DivideIntervals(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInterval("U Interval", "Iu", "Primary interval to divide.", Access.Item).Set(new Interval(0.0, 10.0));
    inputs.AddInterval("V Interval", "Iv", "Secondary interval to divide.", Access.Item).Set(new Interval(0.0, 10.0));
    inputs.AddInteger("U Count", "Cu", "Number of equal length sub-intervals to be created in the primary direction.", new UiInteger(10, 1, 100));
    inputs.AddInteger("V Count", "Cv", "Number of equal length sub-intervals to be created in the secondary direction.", new UiInteger(5, 1, 100));
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInterval("U Intervals", "Ui", "Grid of sub-intervals in the u direction.", Access.Tree);
    outputs.AddInterval("V Intervals", "Vi", "Grid of sub-intervals in the v direction.", Access.Tree);
  }

  /// <summary>
  /// Process data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    // Gather input ...
    access.GetItem(0, out Interval uIvl);
    access.GetItem(1, out Interval vIvl);
    access.GetItem(2, out int uCnt);
    access.GetItem(3, out int vCnt);

    // Check input ...
    access.RectifyDomain(ref uCnt, (1, int.MaxValue), "U-count");
    // Counts below one are raised to one so each direction gives at least one sub-interval.
    access.RectifyDomain(ref vCnt, (1, int.MaxValue), "V-count");

    // Subdivide input domains ...
    double[] uVals = uIvl.T0.ArrayTo(uIvl.T1, uCnt);
    double[] vVals = vIvl.T0.ArrayTo(vIvl.T1, vCnt);

    // Create new intervals ...
    var twigs0 = new Twig<Interval>[vVals.Length - 1];
    var twigs1 = new Twig<Interval>[vVals.Length - 1];
    var paths = new Path[vVals.Length - 1];

    // Each branch i holds one row of the grid: the u sub-intervals, paired with the i-th v
    // sub-interval.
    for (int i = 0; i < vVals.Length - 1; i++)
    {
      paths[i] = new Path(i);

      var uIvls = new Interval[uVals.Length - 1];
      var vIvls = new Interval[uVals.Length - 1];

      for (int j = 0; j < uVals.Length - 1; j++)
      {
        uIvls[j] = new Interval(uVals[j], uVals[j + 1]);
        // The v interval is repeated along the row so both trees have the same shape and items
        // match by index.
        vIvls[j] = new Interval(vVals[i], vVals[i + 1]);
      }

      twigs0[i] = Garden.TwigFromList(uIvls, null, null);
      twigs1[i] = Garden.TwigFromList(vIvls, null, null);
    }

    // Both trees share one path set, one branch per v sub-interval; a 10 by 5 grid gives 5
    // branches of 10 items each.
    var outPaths = new Paths(paths);
    var tree0 = Garden.TreeFromTwigs(outPaths, twigs0);
    var tree1 = Garden.TreeFromTwigs(outPaths, twigs1);

    // Produce output ...
    access.SetTree(0, tree0);
    access.SetTree(1, tree1);
  }
}
