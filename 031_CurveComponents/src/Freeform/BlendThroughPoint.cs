/*
 * Finds one bulge factor, shared by both ends, for which the blend between two guides passes
 * nearest a given point, then outputs that blend. Process first asks Maths.FindMinimum for a
 * minimum of MeasureBlend over factors 0 to 2; if that fails without hitting the point, it
 * repeatedly calls SampleBlendRange, which shrinks the search interval around its best sample, and
 * jumps to larger factor intervals whenever the interval collapses. A remaining deviation above
 * 1e-6 only warns; a factor still NaN gives an error.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Freeform;

[IoId("00000000-e2d6-49b3-b3be-63e91f5d4dee")]
[Author("EvvaLia")]
public sealed class BlendThroughPoint : Component
{
  /// <summary>
  /// Samples per pass; they sit at i/15 of the range, so the upper end itself is never sampled.
  /// </summary>
  private const int SampleDensity = 15;

  public BlendThroughPoint()
    : base
    (
      new Nomen
      (
        "Blend Through Point",
        "Create a smooth blend curve connecting the end of one guide curve to the start of another, while passing through a point.",
        "Curve", "Freeform",
        3, Rank.Vital
      )
    )
  {
  }

  public BlendThroughPoint(IReader reader)
    : base(reader)
  {
  }

  protected override void
  AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("First Curve", "Ca", "Guide curve for the start of the blend curve.", Access.Item, Requirement.MustExist)
          .Set(new Line(Point3d.Origin, new Point3d(0, 1, 0)));
    inputs.AddCurve("Second Curve", "Cb", "Guide curve for the end of the blend curve.", Access.Item, Requirement.MustExist)
          .Set(new Line(new Point3d(1, 2, 0), new Point3d(2, 2, 0)));
    inputs.AddPoint("Point", "Pt", "Point through which the blend curve should pass.", Access.Item, Requirement.MustExist)
          .Set(new Point3d(0.25, 1.75, 0));
    inputs.AddEnum<CurveContinuity>("Continuity", "Bc", "Blend continuity.", CurveContinuity.Curvature, Access.Item, Requirement.MustExist);
  }

  protected override void
  AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Blend", "Bc", "Blend curve connecting both guide curves.", Access.Item);
  }

  protected override void
  Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var valueA, out var assistantA);
    access.GetItemWithCurveAssistant(1, out var valueB, out var assistantB);
    access.GetItem(2, out Point3d point);
    access.GetItem(3, out BlendContinuity continuity);

    if (!point.IsValid)
    {
      access.AddError("Invalid point.", "The through point must be valid to make a blend curve.");
      return;
    }

    var nurbsA = assistantA.ConvertToNurbsCurve(valueA);
    var nurbsB = assistantB.ConvertToNurbsCurve(valueB);
    if (nurbsA is null || nurbsB is null)
    {
      access.AddError("Degenerate guide.", "The guide curves could not be converted to make a blend curve.");
      return;
    }

    var (found, factor, deviation) = Maths.FindMinimum(factor => MeasureBlend(nurbsA, nurbsB, point, continuity, factor), 0, 2);

    // The negated comparison also sends a NaN deviation into the fallback.
    if (!found && !(deviation < 1e-6))
    {
      // NaN marks that no factor has been found yet and leads to the error below.
      factor = double.NaN;
      deviation = double.MaxValue;
      var range = new Interval(0, 2);

      var tries = 0;
      while (true)
      {
        if (!SampleBlendRange(nurbsA, nurbsB, continuity, point, ref range, out var minFactor, out var minDeviation))
          break;

        // Only an improvement replaces the best, so a later interval never overwrites a closer
        // earlier result.
        if (minDeviation < deviation)
        {
          factor = minFactor;
          deviation = minDeviation;
        }

        if (deviation < 1e-6)
          break;

        // Each pass shrinks the range to 2/15 of its length (1/15 at an edge); once it falls below
        // 1e-12 the search moves to the next larger interval, and after 0 to 2 plus the five
        // listed intervals it gives up.
        if (range.Length < 1e-12)
        {
          tries++;
          if (tries > 5)
            break;

          range = tries switch
          {
            1 => new Interval(2, 5),
            2 => new Interval(5, 10),
            3 => new Interval(10, 50),
            4 => new Interval(50, 100),
            _ => new Interval(100, 500),
          };
        }
      }
    }

    if (double.IsNaN(factor))
    {
      access.AddError("Degenerate guide.", "No blend curve could be made between the guide curves.");
      return;
    }

    // A blend that misses the point is still output, with a warning.
    if (deviation > 1e-6)
      access.AddWarning("Poor Blend.", "The best blend is not coincident with the given point.");

    access.SetItem(0, BlendCurveMaths.CreateBlend(nurbsA, nurbsB, continuity, factor, factor));
  }

  private static double MeasureBlend(Curve nurbsA, Curve nurbsB, Point3d point, BlendContinuity continuity, double factor)
  {
    // The using declaration disposes each trial blend once measured, since the search evaluates
    // many.
    using var blend = BlendCurveMaths.CreateBlend(nurbsA, nurbsB, continuity, factor, factor);
    // A factor for which CreateBlend fails gives no number, which the searches treat as a failure.
    if (blend is null)
      return double.NaN;
    blend.ClosestPoint(point, out var blendFactor);

    var closest = blend.PointAt(blendFactor);
    return Math.Max(closest.DistanceTo(point), 0);
  }

  private static bool SampleBlendRange(Curve nurbsA, Curve nurbsB, BlendContinuity continuity, Point3d point, ref Interval range, out double minFactor, out double minDeviation)
  {
    var sample = new double[SampleDensity];
    minFactor = range.Mid;
    minDeviation = double.MaxValue;
    var bestSample = -1;

    for (var i = 0; i < SampleDensity; i++)
    {
      sample[i] = range.ParameterAt((double) i / SampleDensity);
      var blend = BlendCurveMaths.CreateBlend(nurbsA, nurbsB, continuity, sample[i], sample[i]);
      if (blend is null)
        continue;

      if (!blend.ClosestPoint(point, out var blendFactor))
      {
        blend.Dispose();
        continue;
      }

      var closest = blend.PointAt(blendFactor);
      blend.Dispose();

      var deviation = closest.DistanceTo(point);
      if (deviation < minDeviation)
      {
        minFactor = sample[i];
        minDeviation = deviation;
        bestSample = i;
      }
    }

    // No sample produced a usable blend, so the caller stops searching.
    if (bestSample < 0)
      return false;

    // A best sample at either edge keeps the interval between it and its one neighbour; otherwise
    // both neighbours bound the next range, so range 0 to 2 with best sample 3 (factor 0.4) gives
    // about 0.27 to 0.53.
    if (bestSample == 0)
    {
      range.T0 = sample[0];
      range.T1 = sample[1];
    }
    else if (bestSample == SampleDensity - 1)
    {
      range.T0 = sample[SampleDensity - 2];
      range.T1 = sample[SampleDensity - 1];
    }
    else
    {
      range.T0 = sample[bestSample - 1];
      range.T1 = sample[bestSample + 1];
    }

    return true;
  }
}
