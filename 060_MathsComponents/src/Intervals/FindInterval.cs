/*
 * Searches a list of intervals for the one that contains a number and also tracks the interval
 * nearest to the number. Process walks every leaf once. Containing intervals are scored by Metric
 * and the lowest score is kept. Other intervals are ranked by how far the number lies outside
 * them. Strict comparisons mean ties keep the earlier index, and only one of the two outputs
 * carries a real index while the other is -1.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace MathsComponents.Intervals
{
  [IoId("00000000-5651-4d0d-8b42-73d4d19d7a31")]
  [Author("ObleDor")]
  public sealed class FindInterval : Component
  {
    public FindInterval() : base(new Nomen("Find Interval",
      "Find the interval which contains the given number.",
      "Vector", "Interval", 1))
    { }

    public FindInterval(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Twig access hands the whole list to one Process call, so the output indices are positions
      // in that list.
      inputs.AddInterval("Intervals", "In", "Numeric intervals to search.", Access.Twig)
        .Set(new Interval(-1, 0), new Interval(0, 1), new Interval(1, 2));
      inputs.AddNumber("Number", "Nm", "Number to search with.")
        .Set(0.5);
      inputs.AddEnum<IntervalSearch>("Method", "Mt", "Search method to apply.", IntervalSearch.First);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Index", "Ix", "Index of found interval, or -1 if no interval contains the number.");
      outputs.AddInteger("Nearest Index", "Nr", "Index of the interval closest to the number, or -1 if one of the intervals actually contains the number.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetTwig<Interval>(0, out var domains);
      _ = access.GetItem(1, out double number);
      _ = access.GetItem(2, out IntervalSearch search);
      var found = -1;
      var nearest = -1;
      // Both trackers keep the smallest value, and starting at infinity lets the first finite
      // candidate win.
      var best = double.PositiveInfinity;
      var most = double.PositiveInfinity;
      for (var p = 0; p < domains.LeafCount; p++)
      {
        if (domains.NullAt(p)) continue;
        var interval = domains[p].Item;
        // IncludesParameter counts endpoints. With the defaults and a number of 1, both [0,1] and
        // [1,2] contain it: First picks index 1, while Last scores them -1 and -2 and picks index
        // 2.
        if (interval.IncludesParameter(number))
        {
          var metric = Metric(interval, number, p, search);
          if (metric < best)
          {
            best = metric;
            found = p;
          }
        }
        else
        {
          // Outside the interval one of the two terms is positive. For number 3 and [1,2] the
          // distance is 3 - 2 = 1.
          var dist = Math.Max(interval.Min - number, number - interval.Max);
          if (dist < most)
          {
            most = dist;
            nearest = p;
          }
        }
      }
      if (found >= 0)
      {
        // The chosen leaf's metadata travels with its index.
        access.SetPear(0, Pear<int>.Create(found, domains.MetaAt(found)));
        access.SetPear(1, Pear<int>.Create(-1));
      }
      else
      {
        access.SetPear(0, Pear<int>.Create(-1));
        access.SetPear(1, nearest >= 0 ? Pear<int>.Create(nearest, domains.MetaAt(nearest)) : Pear<int>.Create(-1));
      }
    }

    /// <summary>
    /// Maps the search method to a score where smaller is better. The latest, longest and outermost
    /// variants negate their value so the same minimum search serves them. Innermost measures how
    /// far the number's normalized parameter sits from the midpoint 0.5.
    /// </summary>
    static double Metric(Interval interval, double value, int index, IntervalSearch search)
    {
      switch (search)
      {
        case IntervalSearch.First:
          return index;
        case IntervalSearch.Last:
          return -index;
        case IntervalSearch.EarliestStart:
          return interval.Min;
        case IntervalSearch.LatestStart:
          return -interval.Min;
        case IntervalSearch.EarliestEnd:
          return interval.Max;
        case IntervalSearch.LatestEnd:
          return -interval.Max;
        case IntervalSearch.Shortest:
          return Math.Abs(interval.Length);
        case IntervalSearch.Longest:
          return -Math.Abs(interval.Length);
        case IntervalSearch.Innermost:
          return Math.Abs(interval.NormalizedParameterAt(value) - 0.5);
        case IntervalSearch.Outermost:
          return -Math.Abs(interval.NormalizedParameterAt(value) - 0.5);
        default:
          return index;
      }
    }
  }
}
