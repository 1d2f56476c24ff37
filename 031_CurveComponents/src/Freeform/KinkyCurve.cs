/*
 * Builds one polycurve through an ordered point list, breaking it wherever the path turns by at
 * least a threshold angle. Process computes the turn at each interior point with Eval, then walks
 * the points, keeping the current run i0..i1 in a KinkState. Each kink hands the run to Append,
 * which adds a line or an odd-degree interpolated curve, and the last run is appended after the
 * loop.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Rhino;
using GrasshopperIO;

namespace CurveComponents.Freeform;

/// <summary>
/// Create a curve through a sequence of points while maintaining sharp kinks.
/// </summary>
[IoId("00234485-C1EB-49CF-B708-EC1CFA81E8EA")]
[Author("SamK")]
public sealed class KinkyCurve : Component
{
  /// <inheritdoc/>
  public KinkyCurve() : base(new Nomen("Kinky Curve", "Create a curve through a sequence of points while maintaining sharp kinks.", "Curve", "Freeform", 1, Rank.Important)) { }
  /// <inheritdoc/>
  public KinkyCurve(IReader reader) : base(reader)
  {
    // A component read back with only two inputs gets a Degree input, defaulting to 3, appended so
    // that Process can read index 2.
    if (Parameters.InputCount == 2)
    {
      var param = new IntegerParameter("Degree", "Dg", "Odd degree of smooth segments.", Access.Item)
        .Set(3);

      Parameters.AddInput(param);
    }
  }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Points", "Pt", "Sequence of points for the curve.", Access.Twig).Set([

      new Point3d(0, 0, 0),
      new Point3d(1, 0, 0),
      new Point3d(1, 1, 0),
      new Point3d(0.5, 1.2, 0),
      new Point3d(0, 1, 0),
      new Point3d(0, 0, 0)
    ]);

    inputs.AddAngle("Angle", "An", "Angle threshold for smooth versus kinky interpolation.", Access.Item).Set([Angle.FromDegrees(90)]);

    inputs.AddInteger("Degree", "Dg", "Odd degree of smooth segments.", new UiInteger(3, 1, 11), Access.Item);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Curve", "Cr", "Curve defined by a sequence of points.", Access.Item);
    outputs.AddInteger("Count", "Cn", "Number of kinks in the curve.", Access.Item);
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    var state = new KinkState();

    access.GetTwig(0, out Twig<Point3d> pts);
    access.GetItem(1, out Angle angle);
    access.GetItem(2, out state.degree);

    // Brings degree into 3..11 before the parity check, so decrementing an even value never drops
    // below 3 (the smallest even value, 4, becomes 3).
    access.RectifyDomain(ref state.degree, (3, 11), "degree");

    if (state.degree % 2 == 0)
    {
      access.AddWarning("Invalid Degree", "Degrees for interpolated curves must be odd.");
      --state.degree;
    }

    state.points = pts.NonNullItems.ToArray();

    if (state.points.Length < 2)
    {
      access.AddError("Insufficient inputs.", "At least two points are required for a curve.");
      return;
    }

    var num = state.points.Length - 1;
    // angles[i] is the turn at point i; both ends stay 0 and are never tested, since the loops
    // only visit 1 to num−1.
    var angles = new double[num + 1];
    angles[0] = 0;
    angles[num] = 0;

    for (int i = 1; i < num; ++i)
    {
      angles[i] = Eval(i - 1, i, i + 1, ref state);
    }

    var a = Math.Abs(angle.Radians);
    state.i0 = 0;
    state.i1 = 1;
    state.curve = new PolyCurve();
    var kinks = 0;

    // Worked example with the default points and a 70° threshold: the turns at points 1 to 4 come
    // out near 90°, 68°, 44° and 68°, so only point 1 splits the run and Count is 1.
    while (state.i1 < num)
    {
      if (angles[state.i1] >= a)
      {
        ++kinks;
        Append(ref state);
        state.i0 = state.i1;
      }
      ++state.i1;
    }

    Append(ref state);

    access.SetItem(0, state.curve);
    access.SetItem(1, kinks);
  }

  private static double Eval(int α, int β, int γ, ref KinkState a)
  {
    var p0 = a.points[α];
    var p1 = a.points[β];
    var p2 = a.points[γ];

    var a0 = p1 - p0;
    var a1 = p2 - p1;

    // Coincident neighbours have no direction, so the infinite angle makes them a kink at any
    // threshold.
    if (a0.IsZero || a1.IsZero)
      return double.PositiveInfinity;

    return Vector3d.VectorAngle(a0, a1);
  }

  private static void Append(ref KinkState a)
  {
    if (a.i0 == a.i1)
      return;

    var pts = a.points.Slice(a.i0, a.i1 + 1);
    var n = pts.Length;

    // Two points become a straight line; three or more are interpolated at the chosen degree, and
    // a null interpolation result is not appended.
    switch (n)
    {
      case 0:
      case 1:
        return;

      case 2:
        a.curve.Append(new Line(pts[0], pts[1]));
        return;

      default:
        var curve = Curve.CreateInterpolatedCurve(pts, a.degree);

        if (curve != null)
          a.curve.Append(curve);
        return;
    }
  }

  private struct KinkState
  {
    public Point3d[] points;

    public int i0, i1;

    public PolyCurve curve;

    public int degree;
  }
}
