/*
 * Splits a curve using cue points, in one of three modes chosen by the Method input. Each cue
 * point is first projected to its closest curve parameter and dropped when it lies farther away
 * than the Maximum Distance field allows. The points that remain are kept as index-aligned lists
 * of point, parameter and sphere radius. Singleton mode cuts the curve at those parameters through
 * its type assistant. The sphere modes convert the curve to a Rhino curve, intersect it with one
 * sphere per point and sort the resulting spans into fragments outside any sphere (Exterior) and
 * inside one (Interior).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

// ReSharper disable once CheckNamespace

namespace CurveComponents.Analysis
{
  /// <inheritdoc />
  [IoId("00000000-e25a-437a-a16d-2f3a1d0a759d")]
#pragma warning disable RSBP007 // Misplaced Author Attribute
  [Author("ObleDor")]
#pragma warning restore RSBP007 // Misplaced Author Attribute
  public sealed class SplitWithPoints : Component
  {
    /// <summary>
    /// Tolerance for treating two curve parameters as equal and for discarding zero-length trim
    /// intervals.
    /// </summary>
    private const double Epsilon = 1e-12;

    /// <inheritdoc />
    public SplitWithPoints()
      : base(new Nomen("Split With Points",
        "Split a curve into fragments using implied spheres centred on given points.", "Curve", "Fragment", 1,
        Rank.Normal))
    { }

    /// <inheritdoc />
    public SplitWithPoints(IReader reader)
      : base(reader) { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cr", "Curve to split.").Set(new Line(-4.0, -4.0, 0.0, 4.0, 4.0, 0.0));

      inputs.AddPoint("Cue Points", "Pt", "Splitting cue points.", Access.Twig)
        .Set(new Point3d(0.0, 0.0, 0.0), new Point3d(1.0, 0.5, 0.0));

      inputs.AddField("Maximum Distance", "Md",
        "Maximum distance tolerance for taking cue points into account.", new UiNumber(3, 0.1M, 0.001M, 1M));

      inputs.AddField("Sphere Radius", "Rd",
        "Radius of splitting sphere.", new UiNumber(2, 0.1M, 0.01M, 10M));

      inputs.AddEnum("Method", "Mt", "Splitting method to use.", SplittingMethod.Singleton);

      inputs[0].Display = Grasshopper2.Doc.ObjectDisplay.Visible;
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Exterior", "Ex", "Curve fragments outside the splitting spheres.", Access.Twig);

      outputs.AddCurve("Interior", "In", "Curve fragments inside the splitting spheres.", Access.Twig);

      outputs[1].Display = Grasshopper2.Doc.ObjectDisplay.Visible;
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);

      access.GetTwig(1, out Twig<Point3d> points);

      access.GetItem(2, out Field distance);

      access.GetItem(3, out Field radius);

      access.GetItem(4, out SplittingMethod method);

      // The sphere modes use RhinoCommon intersections and later cast the curve to Curve, so it is
      // converted here and its assistant is fetched again to match the new type.
      if (method != SplittingMethod.Singleton)
      {
        curve = assistant.ConvertToRhinoCurve(curve);
        access.VerifyCurveAssistant(curve, out assistant);
      }

      // These three lists stay index-aligned: entry k of each belongs to the same accepted cue
      // point.
      var splitPoints = new List<Point3d>(points.ItemCount);
      var splitTs = new List<double>(points.ItemCount);
      var splitSs = new List<double>(points.ItemCount);

      for (int i = 0; i < points.LeafCount; i++)
      {
        if(points.NullAt(i))
          continue;

        var cue = points.ItemAt(i);
        double t = assistant.FindClosestParameter(curve, cue);
        double s = 0.0;
        var closest = assistant.EvaluatePosition(curve, t);

        // Both fields are sampled at a location, so the tolerance and the radius may vary in
        // space.
        if (closest.DistanceTo(cue) > distance.ScalarAt(cue))
          continue;

        if (method == SplittingMethod.SphereOnCuePoint)
        {
          s = radius.ScalarAt(cue);
          // A sphere centred on the cue point must reach the curve; when the closest curve point
          // lies beyond the radius there would be no intersection, so the cue point is skipped.
          if (closest.DistanceTo(cue).Next(8) > s)
            continue;
        }
        else if (method == SplittingMethod.SphereOnClosestPoint)
        {
          // The sphere is re-centred on the curve itself, so it always touches the curve, and its
          // radius is sampled at that closest point.
          cue = closest;
          s = radius.ScalarAt(closest);
        }

        // In Singleton mode s stays 0, so this clamp only acts in the sphere modes.
        if (s < 0.0)
        {
          access.AddWarning("Negative Radius", "Negative radii are not allowed and will be converted to zero.");
          s = 0.0;
        }

        splitPoints.Add(cue);
        splitTs.Add(t);
        splitSs.Add(s);
      }

      // With no accepted points the whole curve passes through on Exterior, and Interior is left
      // unset.
      if (splitPoints.Count == 0)
      {
        access.SetTwig(0, new[] { curve });
        return;
      }

      switch (method)
      {
        case SplittingMethod.Singleton:
          var parts = SplitSingleton(curve, assistant, splitTs);
          access.SetTwig(0, parts);
          break;

        case SplittingMethod.SphereOnCuePoint:
        case SplittingMethod.SphereOnClosestPoint:
          (var exterior, var interior) = SplitSpheres((Curve) curve, splitPoints, splitSs);
          access.SetTwig(0, exterior);
          access.SetTwig(1, interior);
          break;
      }
    }

    /// <summary>
    /// Sorts the parameters in place and cuts consecutive spans. On an open curve with domain
    /// [0,10] and parameters {3,7}, the spans are [0,3], [3,7] and [7,10]. On a closed curve the
    /// first span instead wraps from the last parameter to the first, giving [7,3] and [3,7], and
    /// Trim joins [7,3] across the seam.
    /// </summary>
    private object?[] SplitSingleton(object curve, ICurveAssistant assistant, List<double> ts)
    {
      ts.Sort();
      var domain = assistant.GetDomain(curve);

      var parts = new List<object?>();

      for (int i = 0; i < ts.Count; ++i)
      {
        Interval trim;
        if (i == 0)
        {
          if (assistant.IsClosed(curve))
            trim = new Interval(ts.Last(), ts[0]);
          else
            trim = new Interval(domain.T0, ts[0]);
        }
        else
          trim = new Interval(ts[i - 1], ts[i]);

        var trimmed = Trim(curve, assistant, trim);
        parts.Add(trimmed);
      }

      if (!assistant.IsClosed(curve))
      {
        var trim = new Interval(ts.Last(), domain.T1);
        var trimmed = Trim(curve, assistant, trim);
        parts.Add(trimmed);
      }

      // Zero-length spans, for example from duplicate parameters or a parameter on a domain end,
      // come back null from Trim and are dropped here.
      parts.RemoveAll(c => c is null);

      return parts.ToArray();
    }

    /// <summary>
    /// Turns the outside and inside parameter intervals into curve fragments with the Rhino-curve
    /// Trim overload. Each result array keeps the order of its intervals.
    /// </summary>
    private (object?[] exterior, object?[] interior) SplitSpheres(Curve curve, List<Point3d> ps, List<double> rs)
    {
      (var outSide, var inSide) = SphereIntervals(curve, ps, rs);

      // plus = Outside spheres
      var outside = new List<object?>();
      for (int i = 0; i < outSide.Length; i++)
      {
        outside.Add(Trim(curve, outSide[i]));
      }

      // zero = Inside spheres
      var inside = new List<object?>();
      for (int i = 0; i < inSide.Length; i++)
      {
        inside.Add(Trim(curve, inSide[i]));
      }

      return (outside.ToArray(), inside.ToArray());
    }

    private (Interval[] plus, Interval[] zero) SphereIntervals(Curve curve, List<Point3d> ps, List<double> rs)
    {
      // The domain ends are seeded so that the spans cover the whole curve even when no sphere
      // reaches an end.
      var parameters = new List<double>(2 + ps.Count * 2)
      {
        curve.Domain.T0, curve.Domain.T1
      };

      var extras = new List<double>();
      for (int i = 0; i < ps.Count; ++i)
      {
        // A near-zero radius makes no usable sphere. Its closest curve parameter is collected
        // instead and is later used only to cut outside spans.
        if (rs[i] < 1e-8)
        {
          if (curve.ClosestPoint(ps[i], out double t))
            extras.Add(t);
          continue;
        }

        // Uses an intersection tolerance of 1e-6 and an overlap tolerance of 1e-5. For an overlap
        // event, both its start (ParameterA) and its end (ParameterB) on the curve become span
        // boundaries.
        var events = Intersection.CurveSurface(curve, new Sphere(ps[i], rs[i]).ToRevSurface(), 1.0E-06, 1.0E-05);
        if (events is null)
          continue;

        foreach (var intersectionEvent in events)
        {
          parameters.Add(intersectionEvent.ParameterA);
          if (intersectionEvent.IsOverlap)
            parameters.Add(intersectionEvent.ParameterB);
        }
      }

      // Sorting and then removing near-duplicates leaves strictly increasing boundaries, so every
      // span built below has positive length.
      parameters.Sort();

      for (int i = parameters.Count - 1; i > 0; i--)
        if (Math.Abs(parameters[i] - parameters[i - 1]) < Epsilon)
          parameters.RemoveAt(i);

      var intervals1 = new List<Interval>();
      var intervals2 = new List<Interval>();

      for (int i = 1; i < parameters.Count; i++)
      {
        var current = new Interval(parameters[i - 1], parameters[i]);
        // Boundaries are sphere crossings, so a whole span is classified by its midpoint. For
        // example, boundaries {0,2,5,10} with one sphere covering 2 to 5 give [2,5] inside and
        // [0,2] and [5,10] outside.
        var mid = InSphere(current.Mid);

        if (mid)
          intervals2.Add(current);
        else
          intervals1.Add(current);
      }

      // Adjacent spans of the same class arise where, for example, two spheres overlap, so a
      // boundary lies inside both. Merging joins them, turning [2,4] and [4,5] into [2,5].
      MergeContiguous(intervals1);
      MergeContiguous(intervals2);

      // Zero-radius points cut only the exterior spans, and they do so after merging so that the
      // cuts are not joined back together.
      SplitIntervals(intervals1, extras);

      // On a closed curve, a span ending at the domain end and a span starting at the domain start
      // form one piece across the seam.
      if (curve.IsClosed)
      {
        MergeAcrossSeam(intervals1, curve.Domain.T0, curve.Domain.T1);
        MergeAcrossSeam(intervals2, curve.Domain.T0, curve.Domain.T1);
      }

      return (intervals1.ToArray(), intervals2.ToArray());

      // A point counts as inside when its distance to any centre is at most that centre's radius.
      bool InSphere(double t)
      {
        var point = curve.PointAt(t);
        for (int i = 0; i < ps.Count; i++)
        {
          if (point.DistanceTo(ps[i]) <= rs[i])
            return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not shift entries not yet visited. The list must be in
    /// ascending order, as it is when built above.
    /// </summary>
    private void MergeContiguous(List<Interval> list)
    {
      for (int i = list.Count - 1; i > 0; i--)
      {
        var I0 = list[i - 1];
        var I1 = list[i];

        if (Math.Abs(I0.T1 - I1.T0) < Epsilon)
        {
          list[i - 1] = new Interval(I0.T0, I1.T1);
          list.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Requires exact equality with the domain ends. The merged interval is decreasing: on domain
    /// [0,10], [8,10] and [0,1] become [8,1], which Trim treats as a wrap across the seam.
    /// </summary>
    private void MergeAcrossSeam(List<Interval> list, double t0, double t1)
    {
      if (list.Count > 1)
      {
        var first = list[0];
        var last = list.Last();

        if (last.T1 == t1 && first.T0 == t0)
        {
          list[0] = new Interval(last.T0, first.T1);
          list.RemoveAt(list.Count - 1);
        }
      }
    }

    /// <summary>
    /// Sorts the caller's list in place into descending order. An interval that strictly contains t
    /// is replaced by [T0,t] and [t,T1]. The i++ makes the loop recheck the left half, which no
    /// longer strictly contains t, so each t cuts an interval at most once; intervals with t as an
    /// endpoint are left alone.
    /// </summary>
    private void SplitIntervals(List<Interval> list, List<double> parameters)
    {
      if (parameters.Count == 0 || list.Count == 0)
        return;

      parameters.Sort();
      parameters.Reverse();

      foreach (double t in parameters)
      {
        for (int i = list.Count - 1; i >= 0; i--)
        {
          var current = list[i];
          if (current.IncludesParameter(t, true))
          {
            list.Insert(i + 1, new Interval(t, current.T1));
            list[i] = new Interval(current.T0, t);
            i++;
          }
        }
      }
    }

    /// <summary>
    /// Trims through the curve's type assistant and returns null for zero length; Length is
    /// negative for decreasing intervals, hence the absolute value. On a closed curve, a decreasing
    /// interval means a wrap across the seam. It is cut as [T0, domain end] plus [domain start,
    /// T1], and the halves are joined into a PolyCurve; if one half is empty, the other is returned
    /// alone.
    /// </summary>
    private object? Trim(object curve, ICurveAssistant assistant, Interval trim)
    {
      if (Math.Abs(trim.Length) < Epsilon)
        return null;

      var domain = assistant.GetDomain(curve);

      if (trim.IsDecreasing && assistant.IsClosed(curve))
      {
        var t1 = Trim(curve, assistant, new Interval(trim.T0, domain.T1));
        var t2 = Trim(curve, assistant, new Interval(domain.T0, trim.T1));

        if (t1 is null)
          return t2;

        if (t2 is null)
          return t1;

        var result = new PolyCurve();

        // The halves may be of any curve type, so each is converted with its own assistant, and a
        // half whose type has no assistant is left out.
        TypeAssistantServer.FindCurveAssistant(t1.GetType(), out assistant);
        if (assistant is not null)
          result.Append(assistant.ConvertToRhinoCurve(t1));

        TypeAssistantServer.FindCurveAssistant(t2.GetType(), out assistant);
        if (assistant is not null)
          result.Append(assistant.ConvertToRhinoCurve(t2));

        return CurveBroker.Simplify(result);
      }

      curve = assistant.Trim(curve, trim);
      return CurveBroker.Simplify(curve);
    }

    /// <summary>
    /// Same steps as the assistant overload, but for a Rhino curve, trimmed with Curve.Trim.
    /// </summary>
    private object? Trim(Curve curve, Interval trim)
    {
      if (Math.Abs(trim.Length) < Epsilon)
        return null;

      var domain = curve.Domain;

      if (trim.IsDecreasing && curve.IsClosed)
      {
        var t1 = Trim(curve, new Interval(trim.T0, domain.T1));
        var t2 = Trim(curve, new Interval(domain.T0, trim.T1));

        if (t1 is null)
          return t2;

        if (t2 is null)
          return t1;

        var result = new PolyCurve();
        TypeAssistantServer.FindCurveAssistant(t1.GetType(), out ICurveAssistant assistant);
        if (assistant is not null)
          result.Append(assistant.ConvertToRhinoCurve(t1));

        TypeAssistantServer.FindCurveAssistant(t2.GetType(), out assistant);
        if (assistant is not null)
          result.Append(assistant.ConvertToRhinoCurve(t2));

        return CurveBroker.Simplify(result);
      }

      return CurveBroker.Simplify(curve.Trim(trim));
    }
  }
}
