/*
 * Computes non-twisting perpendicular frames at curve loci using Rhino's GetPerpendicularFrames,
 * and reports how much each frame turns relative to the one before it. Loci are resolved to
 * parameters, sorted, and culled of near-duplicates. A domain-start or mid-domain parameter is
 * padded in if needed, and the frames are computed once over the sorted set. The padding is then
 * removed, the duplicates are restored as copies, and the input order is put back. Only non-null,
 * resolvable, in-domain loci produce a frame, so skipped loci shorten the output instead of
 * leaving gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  /// <summary>
  /// Gallery component for <see cref="Curve.GetPerpendicularFrames"/>.
  /// </summary>
  [IoId("00000000-7c62-4f72-a9c3-7789b0b50405")]
  [Author("EvvaLia")]
  public sealed class PerpendicularFrames : Component
  {
    /// <summary>
    /// Tolerance for treating two parameters as the same: a thousandth of the domain width, but
    /// never below the gap between domain.Min and domain.Min.Next(32); for a domain [0, 10] the
    /// first term is 0.01.
    /// </summary>
    private static double ComputeTolerance(Interval domain)
    {
      var naive = (domain.T1 - domain.T0) * 1e-3;
      var fine = domain.Min.Next(32) - domain.Min;
      return Math.Max(naive, fine);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PerpendicularFrames"/> class.
    /// </summary>
    public PerpendicularFrames() : base(new Nomen("Perpendicular Frames", "Compute a sequence of perpendicular, non-twisting frames along a curve.", "Curve", "Analysis", 1, Rank.Normal))
    {
    }

    /// <summary>
    /// Deserialising constructor. Do not use.
    /// </summary>
    public PerpendicularFrames(GrasshopperIO.IReader reader) : base(reader)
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
      var loci = ArrayEx.Convert(0.0.ArrayTo(1.0, 10), t => CurveLocus.FromRatio(t));

      inputs.AddCurve("Curve", "Cr", "Curve to evaluate.", Access.Item, Requirement.MustExist).Set(curve);
      inputs.AddCurveLocus("Loci", "Lc", "Curve loci for perpendicular frames.", Access.Twig, Requirement.MustExist).Set(loci);
    }

    /// <summary>
    /// Add outputs to the component.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Frames", "Fr", "Perpendicular frame sequence.", Access.Twig);
      outputs.AddAngle("Angles", "An", "Rotations between planes, as measured around the normal vector of the preceding plane.", Access.Twig);
    }

    /// <summary>
    /// Process data. This happens when inputs are set and the component solution expires.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Retrieve input data.
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
      access.GetTwig(1, out Twig<CurveLocus> loci);

      // Check contents.
      var rcurve = assistant.ConvertToRhinoCurve(curve);
      if (rcurve is null)
      {
        access.AddError("Unknown curve type.", "Curve value could not be converted into a Rhino compliant curve.");
        return;
      }
      var cdom = rcurve.Domain;
      var rparams = new List<double>(loci.LeafCount);
      foreach (var locus in loci.NonNullItems)
      {
        if (locus.ResolveToParameter(curve, assistant, rcurve, out var rparam))
        {
          if (!cdom.IncludesParameter(rparam))
          {
            access.AddWarning($"The locus parameter {rparam} is outside the curve domain [{cdom.Min}, {cdom.Max}].", "All loci must be within the curve's parameter domain.");
          }
          else
          {
            rparams.Add(rparam);
          }
        }
        else
        {
          access.AddWarning(CommonMessages.InvalidCurveLocusText(Parameters.Input(1)), CommonMessages.InvalidCurveLocusInfo(Parameters.Input(1), locus));
        }
      }

      // This stop is required because the steps below read element 0 of the sorted array.
      if (rparams.Count is 0)
      {
        access.AddError($"The '{access.NameIn(1)}' input contains no valid loci.", "At least a single valid curve locus is required.");
        return;
      }

      // Handle the parameters.
      var rpsArray = rparams.ToArray();
      // map records where each sorted value came from, and it is inverted further down to return
      // the frames to the order in which parameters were collected.
      var rpsArraySorted = rpsArray.SortMap(out var map);

      // Remove coincident parameters.
      var tol = ComputeTolerance(cdom);
      var rpsCulled = new List<double>();
      var coincidents = new List<(int index, double t)>();
      rpsCulled.Add(rpsArraySorted[0]);
      for (var i = 1; i < rpsArraySorted.Length; i++)
      {
        var rps = rpsArraySorted[i];
        // Each value is compared with its sorted neighbour, not with the last kept value, and its
        // sorted index is recorded; e.g. sorted [0.2, 0.2, 0.7] keeps [0.2, 0.7] and records index
        // 1.
        if (RhinoMath.EpsilonEquals(rps, rpsArraySorted[i - 1], tol))
        {
          coincidents.Add((i, rps));
        }
        else
        {
          rpsCulled.Add(rps);
        }
      }

      // Unless the first parameter is already  exactly at the domain start, append one there.
      var insertedMinIdx = -1;
      if (!RhinoMath.EpsilonEquals(rpsCulled[0], cdom.Min, tol))
      {
        rpsCulled.Insert(0, cdom.Min);
        insertedMinIdx = 0;
      }

      // If only a single parameter remains, append one at the middle of the domain.
      var insertedMidIdx = -1;
      // At most one of the start and middle inserts can happen, since inserting the start already
      // leaves two parameters; e.g. a single locus at 0 in [0, 1] becomes [0, 0.5].
      if (rpsCulled.Count is 1)
      {
        rpsCulled.Add(cdom.Mid);
        insertedMidIdx = 1;
      }

      // Compute perpendicular frames.
      var rframes = rcurve.GetPerpendicularFrames(rpsCulled.ToArray());
      // A null result ends the solution with only an error, so neither output is set.
      if (rframes is null)
      {
        access.AddError("Failed to compute perpendicular frames. Check input loci for validity.", "Ensure that the input curve and loci are valid and within the curve's domain.");
        return;
      }

      // Remove the inserted parameters from the output.
      if (insertedMidIdx is not -1)
      {
        rframes = rframes.RemoveAt(insertedMidIdx);
      }
      if (insertedMinIdx is not -1)
      {
        rframes = rframes.RemoveAt(insertedMinIdx);
      }

      // Re-add the coincident parameters to the output.
      foreach (var (index, t) in coincidents)
      {
        // Coincidents are replayed in ascending sorted index, so each insert copies the frame just
        // before it: in the example above, the frame at 0.2 is duplicated into index 1, giving
        // [F0.2, F0.2, F0.7]. Runs of three or more equal values chain the same way.
        rframes = rframes.Insert(index, rframes[index - 1]);
      }

      // Restore original order.
      map = map.Invert();
      // Applied only after duplicates are restored, so the array length matches map again.
      rframes = map.Apply(rframes);

      var angs = new Angle[rframes.Length];
      // The first frame has no predecessor, so its angle is zero.
      angs[0] = Angle.FromDegrees(0);
      for (var i = 1; i < angs.Length; i++)
      {
        var p0 = rframes[i - 1];
        var p1 = rframes[i];
        // Angle from the previous frame's X axis to this one's, measured in the previous plane;
        // because the frames are back in input order, unsorted loci compare frames that are not
        // neighbours along the curve.
        var rang = Vector3d.VectorAngle(p0.XAxis, p1.XAxis, p0);
        angs[i] = Angle.FromDegrees(RhinoMath.ToDegrees(rang));
      }

      // Set output data
      access.SetTwig(0, rframes);
      access.SetTwig(1, angs);
    }
  }
}
