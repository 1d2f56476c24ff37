/*
 * Approximates an input curve by chaining copies of given segment curves end to end, each copy
 * moved and rotated to start where the previous one ended. Process converts the input curve and
 * every segment, keeping each segment's leaf index. It then repeatedly asks FindBestLink for the
 * best-fitting placed segment and replaces the curve with the part that link did not cover.
 * FindBestLink places each candidate with PlaceLink and scores it with MeasureLink under the
 * chosen metric. The outputs are the joined result, the placed links and the source index of each
 * link.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Freeform
{
  [Author("SamK")]
  [IoId("00000000-9184-43EC-9D2E-9585C7EEA80A")]
  public sealed class CurveFromSegments : Component
  {
    public CurveFromSegments()
      : base(new Nomen("Curve From Segments", "Approximate a curve using a set of allowed segments.",
          "Curve", "Freeform", 30, Rank.Hidden)) { }

    public CurveFromSegments(IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cu", "Curve to approximate.");
      inputs.AddCurve("Segments", "Sg", "Collection of segments to use.", Access.Twig);
      inputs.AddEnum<FittingMetric>("Metric", "Mt", "Deviation metric to use during approximation.",
        FittingMetric.Deviation);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Approximation result.");
      outputs.AddCurve("Segments", "Sg", "Approximation segments.", Access.Twig);
      outputs.AddInteger("Indices", "Ix", "Segment indices.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      // Collect input
      access.GetCurve(0, out var iCurve);
      access.GetITwig(1, out var sTwig);
      access.GetItem(2, out FittingMetric metric);

      // Process
      var curve = iCurve.ToRhinoCurve();
      if (curve is null)
      {
        access.AddError("Unknown Curve Type", "Input curve could not be converted to a valid Rhino curve.");
        return;
      }

      // Both arrays are sized for every item and later trimmed to the number of segments that
      // converted. indices keeps each segment's leaf position, so the outputs refer back to the
      // input twig.
      var segments = new Curve[sTwig.ItemCount];
      var indices = new int[sTwig.ItemCount];
      var idx = 0;
      for (var p = 0; p < sTwig.LeafCount; p++)
      {
        if (sTwig.NullAt(p))
        {
          continue;
        }

        var pear = sTwig[p];

        var assist = TypeAssistantServer.FindCurveAssistant(pear.Item);
        if (assist is null)
        {
          access.AddWarning("Invalid Segment", "One of the segments is not a recognised curve type.");
          continue;
        }

        var curveSegment = assist.ConvertToRhinoCurve(pear.Item);
        if (curveSegment is null)
        {
          access.AddWarning("Invalid Segment", "One of the segments could not be converted to a valid Rhino compliant curve.");
          continue;
        }

        segments[idx] = curveSegment;
        indices[idx] = p;
        idx++;
      }

      if (idx == 0)
      {
        access.AddError("Insufficient Segments", "At least one valid curve segment is required for curve approximation.");
        return;
      }

      Array.Resize(ref segments, idx);
      Array.Resize(ref indices, idx);

      var linkPears = new List<Pear<Curve>>();
      var linkIdxPears = new List<Pear<int>>();
      var rCurve = new PolyCurve();
      // Each pass consumes the curve up to the chosen link's end parameter. The loop ends once no
      // segment can be placed or no remainder is returned.
      while (true)
      {
        var (linkIdx, link, remainder) = FindBestLink(curve, segments, metric);
        if (remainder is null || link is null)
        {
          break;
        }

        curve = remainder;

        linkPears.Add(Garden.Pear(link));
        linkIdxPears.Add(Garden.Pear(indices[linkIdx]));
        rCurve.Append(link);
      }

      // Set output
      access.SetItem(0, rCurve);
      access.SetTwig(1, linkPears.TwigFromPears());
      access.SetTwig(2, linkIdxPears.TwigFromPears());
    }

    private static (int, Curve?, Curve?) FindBestLink(Curve curve, Curve[] segments, FittingMetric metric)
    {
      Curve? bestLink = null;
      double bestTEnd = double.NaN;
      var bestLinkIdx = -1;
      var bestValue = double.PositiveInfinity;

      for (var s = 0; s < segments.Length; s++)
      {
        if (!PlaceLink(curve, segments[s], out var link, out var tEnd))
        {
          continue;
        }

        // Each link is scored only against the curve between its start and the link's landing
        // parameter, so every candidate is judged on the stretch it would replace.
        var value = MeasureLink(curve.Trim(curve.Domain.T0, tEnd), link, metric);
        if (value < bestValue)
        {
          bestLinkIdx = s;
          bestValue = value;
          bestLink = link;
          bestTEnd = tEnd;
        }
      }

      // A NaN end means no segment could be placed. The default tuple then carries null curves,
      // which stops the caller's loop.
      return double.IsNaN(bestTEnd)
        ? new ValueTuple<int, Curve?, Curve?>()
        : (bestLinkIdx, bestLink, curve.Trim(bestTEnd, curve.Domain.T1));
    }

    /// <summary>
    /// Finds where a segment would land. A sphere centred on the curve start, with radius equal to
    /// the segment's chord length, is intersected with the curve. The hit with the lowest curve
    /// parameter becomes the landing point, and its parameter is returned in tMax.
    /// </summary>
    private static bool PlaceLink(Curve curve, Curve segment, out Curve? link, out double tMax)
    {
      link = null;
      tMax = double.PositiveInfinity;

      var before = curve.PointAtStart;
      var localA = segment.PointAtStart;
      var localB = segment.PointAtEnd;

      var localAB = localA.DistanceTo(localB);

      var sphere = new Sphere(before, localAB);
      var intersects = Intersection.CurveSurface(curve, sphere.ToRevSurface(), 1e-6, 1e-8);
      if (intersects is null || intersects.Count == 0)
      {
        return false;
      }

      var after = Point3d.Unset;
      foreach (var x in intersects)
      {
        // Keeps the intersection with the lowest parameter, so a chord that could reach the curve
        // in several places lands at the first one.
        if (x.ParameterA >= tMax)
        {
          continue;
        }

        tMax = x.ParameterA;
        after = x.PointA;
      }

      if (!after.IsValid)
      {
        return false;
      }

      // The segment's start is first moved onto the curve start, then rotated about that point so
      // its chord points at the landing point. Translation must come first because the rotation
      // centre is the curve start.
      var transform = Transform.Translation(before - localA);
      var orient = Transform.Rotation(localB - localA, after - before, before);

      link = segment.DuplicateCurve();
      link.Transform(orient * transform);
      return true;
    }

    private static double MeasureLink(Curve curve, Curve link, FittingMetric metric)
    {
      switch (metric)
      {
        case FittingMetric.Deviation:
          // Maximum deviation is divided by the covered length. For example, a 0.1 gap over a
          // length of 10 scores 0.01, so short and long links compare fairly.
          return Curve.GetDistancesBetweenCurves(curve, link, 1e-6, out var maxDeviation, out _, out _, out _, out _, out _)
            ? maxDeviation / curve.GetLength()
            : double.PositiveInfinity;

        case FittingMetric.Tangents:
          // Sum of the start and end tangent angles in radians; a link parallel to the curve at
          // both ends scores zero.
          var startAngle = Vector3d.VectorAngle(curve.TangentAtStart, link.TangentAtStart);
          var endAngle = Vector3d.VectorAngle(curve.TangentAtEnd, link.TangentAtEnd);
          return startAngle + endAngle;

        case FittingMetric.Area:
          // Samples SpanCount * 10 intervals including both ends, so a one-span link gives 11
          // points. Each sample is paired with its closest point on the curve.
          link.DivideByCount(link.SpanCount * 10, true, out var aPts);
          var bPts = aPts.Convert(p =>
          {
            curve.ClosestPoint(p, out var t);
            return curve.PointAt(t);
          });

          var mesh = new Mesh();
          // Vertex 2m holds the curve point and 2m+1 the link point, so face f joins sample f to
          // sample f+1. The summed quad area measures the gap between the two curves.
          for (var m = 0; m < bPts.Length; m++)
          {
            mesh.Vertices.Add(bPts[m]);
            mesh.Vertices.Add(aPts[m]);
          }

          for (var f = 0; f < bPts.Length - 1; f++)
          {
            var mIdx = f * 2;
            mesh.Faces.AddFace(mIdx, mIdx + 1, mIdx + 3, mIdx + 2);
          }

          return AreaMassProperties.Compute(mesh, true, false, false, false).Area;

        default:
          return double.PositiveInfinity;
      }
    }
  }
}
