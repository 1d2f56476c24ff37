/*
 * Builds one horizontal plane per curve locus: it sits on the curve, its X axis is the curve
 * tangent flattened onto world XY, and its normal is world Z, so frames never tilt with the curve.
 * Loci are handled in input order, and the last good direction is carried from one locus to the
 * next. Where the flattened tangent vanishes, the frame uses the direction of a short chord around
 * the point, then the previous frame's direction, then world X.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  /// <summary>
  /// Component which computes a sequence of horizontal frames along a curve.
  /// </summary>
  [IoId("00000000-0cd1-4818-8043-03f9513f579b")]
  [Author("EvvaLia")]
  public sealed class HorizontalFrames : Component
  {
    /// <summary>
    /// Estimates a horizontal direction from a short chord around t, for use where the analytic
    /// tangent is vertical or zero. Both chord ends are clamped to the domain, so a t at either end
    /// still gets a one-sided chord.
    /// </summary>
    private static Vector3d SampleHorizontalDirection(object curve, ICurveAssistant assistant, double t, Vector3d fallback)
    {
      var domain = assistant.GetDomain(curve);
      // The step is a millionth of the domain length, but never below 1e-9; for a domain [0, 1]
      // and t = 0.5 the chord runs from 0.499999 to 0.500001.
      var delta = Math.Max(domain.Length * 1e-6, 1e-9);
      var lo = Math.Max(domain.Min, t - delta);
      var hi = Math.Min(domain.Max, t + delta);
      // The chord only collapses when the domain is too narrow, e.g. a zero-length domain where lo
      // and hi both clamp to the same value.
      if (hi <= lo)
      {
        return fallback;
      }

      var tangent = assistant.EvaluatePosition(curve, hi) - assistant.EvaluatePosition(curve, lo);
      // Dropping Z before unitizing is what keeps the direction horizontal; a vertical chord then
      // shrinks to zero and the caller's fallback is returned.
      tangent.Z = 0;
      if (!tangent.Unitize() || tangent.IsTiny(1e-32))
      {
        return fallback;
      }

      return tangent;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HorizontalFrames"/> class.
    /// </summary>
    public HorizontalFrames() : base(new Nomen("Horizontal Frames", "Compute a sequence of horizontal frames along a curve.", "Curve", "Analysis", 1, Rank.Normal))
    {
    }

    /// <summary>
    /// Deserialising constructor. Do not use.
    /// </summary>
    public HorizontalFrames(GrasshopperIO.IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Add inputs to the component.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      var curve = Curve.CreateControlPointCurve(
        [
          new Point3d(0, 0, 0),
          new Point3d(0, 1, 0),
          new Point3d(0, 1, 1),
          new Point3d(1, 1, 1),
          new Point3d(1, 1, 0),
          new Point3d(1, 0, 0),
        ]);
      curve.Domain = new Interval(0.0, 1.0);
      var loci = ArrayEx.Convert<double, CurveLocus>(0.0.ArrayTo(1.0, 10), CurveLocus.FromRatio);

      inputs.AddCurve("Curve", "Cr", "Curve to evaluate.", Access.Item, Requirement.MustExist).Set(curve);
      inputs.AddCurveLocus("Loci", "Lc", "Curve loci for horizontal frames.", Access.Twig, Requirement.MustExist).Set(loci);
    }

    /// <summary>
    /// Add outputs to the component.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Frames", "Fr", "Horizontal frame sequence.", Access.Twig);
    }

    /// <summary>
    /// Process data. This happens when inputs are set and the component solution expires.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Retrieve input data.
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
      access.GetTwig(1, out Twig<CurveLocus> loci);

      // Process.
      var pears = new List<Pear<Plane>>(loci.LeafCount);
      // Carried across iterations so a degenerate tangent can reuse the direction of the last
      // frame actually built; null or skipped loci leave it unchanged.
      var prevTangent = Vector3d.Unset;
      var hasPrevTangent = false;
      foreach (var pear in loci.Pears)
      {
        if (pear is null)
        {
          // A null placeholder keeps the output aligned entry by entry with the input pears.
          pears.Add(null);
          continue;
        }

        if (!pear.Item.ResolveToParameter(curve, assistant, out var t))
        {
          access.AddWarning("Invalid Locus", "A locus failed to resolve and was skipped.");
          pears.Add(null);
          continue;
        }

        var tangent = assistant.EvaluateTangent(curve, t, CurveEvaluationSide.Default);
        tangent.Z = 0;

        if (!tangent.Unitize() || tangent.IsTiny(1e-32))
        {
          var fallback = hasPrevTangent ? prevTangent : Vector3d.XAxis;
          tangent = SampleHorizontalDirection(curve, assistant, t, fallback);
        }

        // For a unit horizontal tangent, Z cross tangent is the tangent turned 90 degrees
        // anticlockwise in plan, e.g. (1,0,0) gives (0,1,0), so the plane normal comes out as +Z.
        var yAxis = Vector3d.CrossProduct(Vector3d.ZAxis, tangent);
        var frame = new Plane(assistant.EvaluatePosition(curve, t), tangent, yAxis);
        pears.Add(Garden.Pear(frame, pear.Meta));
        prevTangent = tangent;
        hasPrevTangent = true;
      }

      // Set output data
      access.SetTwig(0, Garden.TwigFromPears(pears));
    }
  }
}
