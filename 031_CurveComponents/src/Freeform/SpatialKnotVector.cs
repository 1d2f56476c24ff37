/*
 * Grasshopper component that builds a NURBS knot vector from control points, a degree and a
 * spacing type. Process validates the inputs and dispatches to one of six public builders. Uniform
 * builders use only the point count. Chord-length and centripetal builders first turn the points
 * into cumulative parameters normalised to [0, 1]; clamped vectors then average those parameters,
 * while periodic vectors copy them. Each vector has pointCount + degree − 1 knots.
 */
using GrasshopperIO;

namespace CurveComponents.Freeform;

[IoId("00000000-d6af-4a63-b136-6a2c934bbe8b")]
[Author("ObleDor")]
public sealed class SpatialKnotVector : Component
{
  public SpatialKnotVector()
    : base(
      new Nomen("Spatial Knot Vector",
        "Create a non-uniform knot vector for NURBS curves and surfaces based on control point spacings.",
        chapter: "Curve",
        section: "Freeform",
        slot: 01,
        rank: Rank.Important))
  { }

  public SpatialKnotVector(IReader reader)
    : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    const string pointsName = "Points";
    const string pointsNick = "Pt";
    const string pointsDesc = "Control point locations.";

    const string degreeName = "Degree";
    const string degreeNick = "Dg";
    const string degreeDesc = "NURBS degree.";

    const string typeName = "Type";
    const string typeNick = "Ty";
    const string typeDesc = "Knot vector spacing algorithm to apply.";

    inputs.AddPoint(pointsName, pointsNick, pointsDesc, Access.Twig).Set(new[]
      {
        Point3d.Origin, new Point3d(1.0, 0.0, 0.0),
        new Point3d(2.0, 0.0, 0.0), new Point3d(2.0, 1.0, 0.0),
        new Point3d(2.0, 2.0, 0.0), new Point3d(2.0, 3.0, 0.0),
      });

    inputs.AddInteger(degreeName, degreeNick, degreeDesc, new UiInteger(3, lower: 1, upper: 11));
    inputs.AddEnum(typeName, typeNick, typeDesc, KnotSpacing.ClampedChordLength);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    const string knotsName = "Knots";
    const string knotsNick = "Kn";
    const string knotsDesc = "NURBS knot vector.";

    outputs.AddNumber(knotsName, knotsNick, knotsDesc, Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Point3d> pointTwig);
    access.GetItem(1, out int degree);
    access.GetItem(2, out KnotSpacing type);

    // Degree is forced into 1–11 here and may be lowered further to pointCount − 1. Null points
    // are discarded before counting.
    access.RectifyDomain(ref degree, (1, 11), nameof(degree));
    var points = pointTwig.NonNullItems.ToArray();

    if (points.Length < 2)
    {
      access.AddError("Insufficient Points",
        "At least two control points are needed for a knot vector.");
      return;
    }

    if (points.Length < degree + 1)
    {
      access.AddWarning("Excessive Degree", "The degree may not exceed the" +
        " number of control points minus one.");
      degree = points.Length - 1;
    }

    // An unrecognised spacing value falls back to clamped uniform.
    var result = type switch
    {
      KnotSpacing.ClampedUniform => ClampedUniform(points.Length, degree),
      KnotSpacing.ClampedChordLength => ClampedChordLength(points, degree),
      KnotSpacing.ClampedCentripetal => ClampedCentripetal(points, degree),
      KnotSpacing.PeriodicUniform => PeriodicUniform(points.Length, degree),
      KnotSpacing.PeriodicChordLength => PeriodicChordLength(points, degree),
      KnotSpacing.PeriodicCentripetal => PeriodicCentripetal(points, degree),
      _ => ClampedUniform(points.Length, degree),
    };

    access.SetTwig(0, result);
  }

  /// <summary>
  /// Produces degree zeros, then pointCount − degree − 1 evenly spaced interior knots, then degree
  /// ones. For example, 6 points at degree 3 give [0,0,0,1/3,2/3,1,1,1]. When pointCount = degree +
  /// 1 there are no interior knots.
  /// </summary>
  public static double[] ClampedUniform(int pointCount, int degree)
  {
    var knots = new double[pointCount + degree - 1];

    for (var i = 0; i < degree; ++i)
    {
      knots[i] = 0.0;
    }

    var count = knots.Length - 2 * degree;
    for (var i = 0; i < count; ++i)
    {
      knots[degree + i] = (i + 1) / (count + 1.0);
    }

    for (var i = 0; i < degree; ++i)
    {
      knots[knots.Length - degree + i] = 1.0;
    }

    return knots;
  }

  public static double[] ClampedChordLength(Point3d[] points, int degree)
  {
    return ClampedFromParameters(ChordLengthParameters(points), degree);
  }

  public static double[] ClampedCentripetal(Point3d[] points, int degree)
  {
    return ClampedFromParameters(CentripetalParameters(points), degree);
  }

  /// <summary>
  /// Knots are evenly spaced from 0 to 1 across all of them; for example, 3 points at degree 2 give
  /// [0, 1/3, 2/3, 1].
  /// </summary>
  public static double[] PeriodicUniform(int pointCount, int degree)
  {
    var knots = new double[pointCount + degree - 1];

    for (var i = 0; i < knots.Length; ++i)
    {
      knots[i] = i / (knots.Length - 1.0);
    }

    return knots;
  }

  public static double[] PeriodicChordLength(Point3d[] points, int degree)
  {
    return PeriodicFromParameters(ChordLengthParameters(points), degree);
  }

  public static double[] PeriodicCentripetal(Point3d[] points, int degree)
  {
    return PeriodicFromParameters(CentripetalParameters(points), degree);
  }

  /// <summary>
  /// Divides cumulative distances by their total, so the first value is 0 and the last is 1; points
  /// (0,0,0), (1,0,0), (3,0,0) give [0, 1/3, 1]. Coincident points make the total zero, and uniform
  /// i/(count−1) is used instead, which needs at least two points.
  /// </summary>
  private static double[] ChordLengthParameters(Point3d[] points)
  {
    var count = points.Length;
    var result = new double[count];
    var accumulator = new double[count];

    accumulator[0] = 0.0;
    for (var i = 1; i < count; ++i)
    {
      accumulator[i] = accumulator[i - 1] + points[i].DistanceTo(points[i - 1]);
    }

    var total = accumulator[count - 1];

    if (total < 1e-64)
    {
      for (var i = 0; i < count; ++i)
        result[i] = i / (count - 1.0);

      return result;
    }

    for (var i = 0; i < count; ++i)
    {
      result[i] = accumulator[i] / total;
    }

    return result;
  }

  /// <summary>
  /// Works like chord length but sums square roots of the distances, which damps long spans. The
  /// same points accumulate [0, 1, 1+√2], which normalises to about [0, 0.414, 1].
  /// </summary>
  private static double[] CentripetalParameters(Point3d[] points)
  {
    var count = points.Length;
    var result = new double[count];
    var accumulator = new double[count];

    accumulator[0] = 0.0;
    for (var i = 1; i < count; ++i)
    {
      accumulator[i] = accumulator[i - 1] + Math.Sqrt(points[i].DistanceTo(points[i - 1]));
    }

    var total = accumulator[count - 1];

    if (total < 1e-64)
    {
      for (var i = 0; i < count; ++i)
        result[i] = i / (count - 1.0);

      return result;
    }

    for (var i = 0; i < count; ++i)
    {
      result[i] = accumulator[i] / total;
    }

    return result;
  }

  /// <summary>
  /// Interior knot i is the mean of parameters i+1 through i+degree. The default six points are
  /// spaced 1 apart, giving parameters [0, .2, .4, .6, .8, 1]. At degree 3 the interior knots are
  /// (.2+.4+.6)/3 = .4 and .6, so the result is [0,0,0,.4,.6,1,1,1].
  /// </summary>
  private static double[] ClampedFromParameters(double[] parameters, int degree)
  {
    var length = parameters.Length - 1 + degree;
    var result = new double[length];

    for (var i = 0; i < degree; ++i)
    {
      result[i] = 0.0;
    }

    var count = length - 2 * degree;
    for (var i = 0; i < count; ++i)
    {
      var avg = 0.0;

      for (var j = i + 1; j <= i + degree; ++j)
        avg += parameters[j];

      result[degree + i] = avg / degree;
    }

    for (var i = 0; i < degree; ++i)
    {
      result[result.Length - degree + i] = 1.0;
    }

    return result;
  }

  /// <summary>
  /// Interior parameters are copied as-is; the degree knots before them continue the first spacing
  /// and the last knot continues the last one. Parameters [0,.5,1] at degree 2 give [-.5,0,.5,1].
  /// </summary>
  private static double[] PeriodicFromParameters(double[] parameters, int degree)
  {
    var n = parameters.Length - 1;
    var length = n + degree;
    var result = new double[length];

    for (var i = 1; i <= n - 1; ++i) result[degree + i - 1] = parameters[i];

    var firstDistance = parameters[1] - parameters[0];
    for (var i = 0; i < degree; ++i) result[degree - 1 - i] = result[degree - i] - firstDistance;

    var lastDistance = parameters[n] - parameters[n - 1];
    // start indexes the last copied interior parameter, and extrapolation fills forward from there
    // to the final slot.
    var start = degree + n - 2;
    for (var i = 1; start + i < length; ++i) result[start + i] = result[start + i - 1] + lastDistance;

    return result;
  }
}
