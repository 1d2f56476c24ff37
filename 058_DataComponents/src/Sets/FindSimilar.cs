/*
 * Finds the list item closest to a search value, using a distance function chosen for the search
 * value's type. The component passes the values twig and the search item to
 * SimilarityLogic.FindSimilar. That method picks a metric by the search value's runtime type,
 * scans every non-null item, and returns a result code along with the index of the smallest
 * distance. The component turns each failure code into a warning and outputs index -1; on success
 * it outputs the matching item and its index. Metrics are registered once, in the static
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Types;

using Rhino.Geometry;

namespace DataComponents.Sets
{
  [IoId("00000000-3dcb-46fd-b994-bf0313501e69")]
  [Author("JaneQ")]
  public sealed class FindSimilar : Component
  {
    public FindSimilar()
      : base(new Grasshopper2.UI.Nomen("Find Similar", "Find the value in a list which is most similar to a given value.", "Data", "List", 10, Grasshopper2.UI.Rank.Normal))
    {
    }

    public FindSimilar(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      var values = inputs.AddGeneric("Values", "Vs", "List of values to search in.", Access.Twig);
      values.Set(["Apricot", "Banana", "Cherry", "Lime", "Lemon"]);

      var search = inputs.AddGeneric(
        "Search", "Se", "Approximate value to search for.", Access.Item, Requirement.MustExist);
      // With these defaults the search string is compared to each fruit by Levenshtein distance,
      // and the lowest distance wins.
      search.Set(["Ananas"]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Value", "Vl", "Value most similar to the given search criterion.", Access.Item);
      outputs.AddInteger("Index", "Ix", "Index of the most similar value.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig twig);
      access.GetItem(1, out object hint);

      // The out metric, which is the best distance, is not used here; only the result code and the
      // index drive the outputs.
      var result = SimilarityLogic.FindSimilar(twig, hint, out var index, out var metric);

      switch (result)
      {
        case SimilarityResult.MissingSearchType:
          access.AddWarning("Mismatched Inputs", "None of the values in the list were of a comparable type.");
          access.SetItem(1, -1);
          break;
        case SimilarityResult.NullMismatch:
          access.AddWarning("Mismatched Nulls", "The difference between nulls and values is infinite and does not allow for a similarity metric.");
          access.SetItem(1, -1);
          break;
        case SimilarityResult.UnsupportedHintType:
          access.AddWarning("Unsupported Type", $"This component does not know how to compute similarities for values of type '{Naming.Format(hint.GetType())}'.");
          access.SetItem(1, -1);
          break;
        default:
          // Reached only on Success, so index is a valid position in twig.
          access.SetPear(0, twig[index]);
          access.SetItem(1, index);
          break;
      }
    }
  }

  internal static class SimilarityLogic
  {
    /// <summary>
    /// The two lists run in parallel: the metric at position i belongs to the type at position i.
    /// </summary>
    private static readonly List<Type> _types;
    private static readonly List<Metric> _metrics;

    static SimilarityLogic()
    {
      _types = new(24);
      _metrics = new(24);

      Register<bool>(SimilarityBoolean);
      Register<double>(SimilarityNumber);
      Register<int>(SimilarityInteger);
      Register<BigInteger>(SimilarityINTEGER);
      Register<Complex>(SimilarityComplex);

      Register<Interval>(SimilarityInterval);
      Register<Point2d>(SimilarityPoint2);
      Register<Point3d>(SimilarityPoint3);
      Register<Vector3d>(SimilarityVector3);
      Register<Rhino.Geometry.Plane>(SimilarityPlane);
      Register<Line>(SimilarityLine);
      Register<Arc>(SimilarityArc);
      Register<Circle>(SimilarityCircle);

      Register<string>(SimilarityText);
    }

    /// <summary>
    /// Wraps a typed metric in an object-based Metric by casting both arguments. An item of another
    /// type throws on the cast, and FindSimilar catches that and skips the item.
    /// </summary>
    public static void Register<T>(Func<T, T, double> metric)
    {
      _types.Add(typeof(T));
      _metrics.Add((a, b) => metric((T)a, (T)b));
    }

    /// <summary>
    /// Throws on a null or empty twig. Until a candidate is found, index stays -1 and distance
    /// stays positive infinity.
    /// </summary>
    public static SimilarityResult FindSimilar(ITwig twig, object? hint, out int index, out double distance)
    {
      index = -1;
      distance = double.PositiveInfinity;

      if (twig is null) { throw new ArgumentNullException(nameof(twig)); }
      if (twig.LeafCount == 0) { throw new ArgumentException(nameof(twig)); }

      // This is a special case for exact null matches.
      if (hint is null)
      {
        // A null search matches only null items. The first null wins with distance 0, and if there
        // is no null the result is NullMismatch.
        for (int i = 0; i < twig.LeafCount; i++)
        {
          if (twig.NullAt(i))
          {
            index = i;
            distance = 0;
            return SimilarityResult.Success;
          }
        }

        return SimilarityResult.NullMismatch;
      }

      var hintType = hint.GetType();
      Metric? metric = null;
      // The first registered type assignable from the search value's type wins, so registration
      // order matters when types overlap.
      for (int i = 0; i < _types.Count; i++)
      {
        if (_types[i].IsAssignableFrom(hintType))
        {
          metric = _metrics[i];
          break;
        }
      }

      if (metric is null) { return SimilarityResult.UnsupportedHintType; }

      for (int i = 0; i < twig.LeafCount; i++)
      {
        if (twig.NullAt(i)) { continue; }

        try
        {
          var dist = metric(hint, twig.ItemAt(i));

          if (double.IsNaN(dist)) { continue; }

          // The strict comparison keeps the earliest of tied items; for numbers [3, 7, 5] with
          // search 6, the distances are 3, 1, 1 and index 1 is chosen.
          if (dist < distance)
          {
            distance = dist;
            index = i;
          }
        }
        catch { }
      }

      // index is still -1 only if every item was null, failed the cast or metric, or gave NaN.
      if (index < 0) { return SimilarityResult.MissingSearchType; }
      return SimilarityResult.Success;
    }

    delegate double Metric(object a, object b);

    private static double SimilarityBoolean(bool a, bool b) => a == b ? 0 : 1;

    private static double SimilarityNumber(double a, double b) => Math.Abs(a - b);

    private static double SimilarityInteger(int a, int b) => Math.Abs(a - b);

    /// <summary>
    /// Uses the base-10 logarithm of the absolute difference, so a difference of 1000 scores 3.
    /// </summary>
    private static double SimilarityINTEGER(BigInteger a, BigInteger b) => BigInteger.Log10(BigInteger.Abs(a - b));

    private static double SimilarityComplex(Complex a, Complex b) => (a - b).Magnitude;

    private static double SimilarityInterval(Interval a, Interval b) => Math.Abs(a.Min - b.Min) + Math.Abs(a.Max - b.Max);

    private static double SimilarityPoint2(Point2d a, Point2d b) => a.DistanceTo(b);

    private static double SimilarityPoint3(Point3d a, Point3d b) => a.DistanceTo(b);

    private static double SimilarityVector3(Vector3d a, Vector3d b) => (a - b).Length;

    /// <summary>
    /// Origin distance counts fully, while axis differences are weighted by a tenth; for example, a
    /// flipped X axis alone (difference length 2) adds 0.2.
    /// </summary>
    private static double SimilarityPlane(Rhino.Geometry.Plane a, Rhino.Geometry.Plane b) => a.Origin.DistanceTo(b.Origin) + (a.XAxis - b.XAxis).Length / 10.0 + (a.YAxis - b.YAxis).Length / 10.0;

    private static double SimilarityLine(Line a, Line b) => (a.From.DistanceTo(b.From) + a.To.DistanceTo(b.To)) * 0.5;

    private static double SimilarityArc(Arc a, Arc b) => (a.StartPoint.DistanceTo(b.StartPoint) + a.EndPoint.DistanceTo(b.EndPoint) + a.MidPoint.DistanceTo(b.MidPoint)) / 3.0;

    /// <summary>
    /// Averages the centre distance, the radius difference and the normal difference.
    /// </summary>
    private static double SimilarityCircle(Circle a, Circle b) => (a.Center.DistanceTo(b.Center) + Math.Abs(a.Radius - b.Radius) + (a.Normal - b.Normal).Length) / 3.0;

    /// <summary>
    /// Compares strings ordinally, character by character, using Levenshtein edit distance.
    /// </summary>
    private static double SimilarityText(string a, string b) => Prose.Distance(a, b, StringComparison.Ordinal, Prose.StringMetric.Levenshtein);
  }
}
