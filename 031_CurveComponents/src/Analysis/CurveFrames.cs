/*
 * Builds one plane per curve locus, placed at the point on the input curve, with its X axis along
 * the unit tangent and its Y axis along the curvature direction. Each locus is resolved to a
 * parameter, and the first and second derivatives there give the two axes, with the second
 * derivative made perpendicular to the tangent. Where that leaves no usable direction, a fallback
 * Y axis comes from the curve's own plane or else from a world axis. The curve plane is found
 * lazily, once per Process call, and cached in two locals. Loci that cannot be resolved, or give
 * degenerate vectors, add a warning and a null entry so output positions line up with input loci.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace CurveComponents.Analysis
{
  [GrasshopperIO.IoId("00000000-C1B0-4BE2-BE78-6887EC26B7D5")]
  [Grasshopper2.Author("JohnQ")]
  public sealed class CurveFrames : Component
  {
    /// <inheritdoc />
    public CurveFrames() : base(new Nomen("Curve Frames", "Compute a sequence of curvature frames along a curve.", "Curve", "Analysis", 1))
    { }

    /// <inheritdoc />
    public CurveFrames(GrasshopperIO.IReader reader) : base(reader)
    { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      var curve = Curve.CreateControlPointCurve(new[] {
        new Point3d(0, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 1, 1), new Point3d(1, 1, 1), new Point3d(1, 1, 0), new Point3d(1, 0, 0)
      });
      curve.Domain = new Interval(0, 1);

      inputs.AddCurve("Curve", "Cr", "Curve to evaluate.").Set(curve);
      inputs.AddCurveLocus("Loci", "Lc", "Curve loci for curvature frames.", Access.Twig).Set(0.0.ArrayTo(1.0, 10).Convert(CurveLocus.FromRatio));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Frames", "Fr", "Frame sequence.", Access.Twig);
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
      access.GetTwig(1, out Twig<CurveLocus> loci);

      // Capacity is the input leaf count, and exactly one entry, possibly null, is added for each
      // input pear.
      var frames = new List<Pear<Plane>>(loci.LeafCount);
      var curvePlane = Plane.Unset;
      var curvePlaneResolved = false;
      foreach (var pear in loci.Pears)
      {
        if (pear is null)
        {
          // A null input stays null, so the output twig keeps the input's order and length.
          frames.Add(null);
          continue;
        }

        if (!pear.Item.ResolveToParameter(curve, assistant, out double t))
        {
          access.AddWarning("Invalid Locus", "A locus failed to resolve and was skipped.");
          frames.Add(null);
          continue;
        }

        var x = Vector3d.Unset;
        var y = Vector3d.Zero;
        var derivatives = assistant.EvaluateDerivatives(curve, t, CurveEvaluationSide.Default, 2);

        // Only a result with at least three entries supplies both a first derivative (index 1) and
        // a second derivative (index 2). Otherwise the tangent is evaluated directly and y stays
        // zero, which forces the fallback below.
        if (derivatives is not null && derivatives.Length > 2)
        {
          x = derivatives[1];
          y = derivatives[2];
        }
        else
        {
          x = assistant.EvaluateTangent(curve, t, CurveEvaluationSide.Default);
        }

        if (!x.IsValid || !x.Unitize())
        {
          access.AddWarning("Invalid tangent vector", $"A tangent vector at parameter {t:F8} was unable to be unitized and was skipped.");
          frames.Add(null);
          continue;
        }

        // Vector times vector is the dot product here, so this removes y's component along the
        // unit x and keeps the part normal to the tangent; e.g. x=(1,0,0) and y=(2,3,0) give
        // y=(0,3,0).
        y -= y * x * x;

        // This fails where the second derivative is zero or parallel to the tangent, as on
        // straight spans.
        if (!y.Unitize())
        {
          // On a planar curve the normal is taken within the curve plane (plane Z cross tangent)
          // so the frames stay in that plane. Otherwise world Z is used, swapped for world X when
          // the tangent is parallel or antiparallel to Z, since the cross product would vanish.
          if (eq())
            y = Vector3d.CrossProduct(curvePlane.ZAxis, x);
          else
            y = Vector3d.CrossProduct(x.IsParallelTo(Vector3d.ZAxis) != 0 ? Vector3d.XAxis : Vector3d.ZAxis, x);

          if (!y.Unitize())
          {
            access.AddWarning("Invalid normal vector", $"A normal vector at parameter {t:F8} was unable to be unitized and was skipped.");
            frames.Add(null);
            continue;
          }
        }

        // Each frame keeps the metadata of its input pear.
        frames.Add(Garden.Pear(new Plane(assistant.EvaluatePosition(curve, t), x, y), pear.Meta));
      }

      access.SetTwig(0, Garden.TwigFromPears(frames));

      // Planarity is tested only on the first call; later calls reuse curvePlane, which stays
      // Unset if the test fails.
      bool eq()
      {
        if (!curvePlaneResolved)
        {
          curvePlaneResolved = true;
          var plane = default(Plane);
          double deviation = default;
          assistant.IsPlanar(curve, out plane, out deviation);

          // The planarity tolerance scales with length but never drops below 1e-9: a curve 5 units
          // long allows a deviation of 5e-6.
          var tol = Math.Max(1e-9, 1e-6 * assistant.GetLength(curve));
          if (plane.IsValid && deviation <= tol)
            curvePlane = plane;
        }

        return curvePlane.IsValid;
      }
    }
  }
}
