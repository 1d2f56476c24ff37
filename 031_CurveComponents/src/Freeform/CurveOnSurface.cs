/*
 * Interpolates a curve lying on a surface through a twig of surface loci and also reports its
 * length. SurfaceBroker converts the surface input, and each locus is resolved to a UV parameter
 * pair. The pairs go to InterpolatedCurveOnSurfaceUV with the absolute tolerance from the pin this
 * class declares through IPinCushion. When closed is set, the UV list is made to end at its first
 * point before interpolation.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [Author("LeeT")]
  [IoId("00000000-C051-4F8E-A371-5E98C1A6E2F7")]
  public sealed class CurveOnSurface : Component, IPinCushion
  {
    public CurveOnSurface()
      : base(new Nomen("Curve On Surface", "Create an interpolated curve through a sequence of points on a surface.",
          "Curve", "Freeform", 1, Rank.Normal)) { }

    public CurveOnSurface(IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Default loci are given in normalised coordinates, so they run corner to corner across the
      // surface whatever its domain.
      var defaultPts = new[]
      {
              SurfaceLocus.FromNormalised(new Point2d(0.0, 0.0)),
              SurfaceLocus.FromNormalised(new Point2d(0.25,0.5)),
              SurfaceLocus.FromNormalised(new Point2d(0.75,0.5)),
              SurfaceLocus.FromNormalised(new Point2d(1.0, 1.0)),
            };

      inputs.AddSurface("Surface", "Sf", "Base surface.")
        .Set(new Sphere(Plane.WorldXY, 5.0));
      inputs.AddSurfaceLocus("Locus", "Lc", "Sequence of locus points for the curve.", Access.Twig)
        .Set(defaultPts);
      inputs.AddBoolean("Closed", "Cl", "If true, the interpolated curve will be closed.")
        .Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Resulting curve on the surface.", Access.Item);
      outputs.AddNumber("Length", "Ln", "Curve length.", Access.Item);
    }

    /// <summary>
    /// Advertises the absolute tolerance pin, which supplies the tolerance read through
    /// GetTolerance for interpolation.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      // Collect input
      access.GetItem<object>(0, out var surfaceObj);
      access.GetTwig(1, out Twig<SurfaceLocus> sTwig);
      access.GetItem(2, out bool closed);
      access.GetTolerance(out double absTol);

      // Process
      var surface = SurfaceBroker.ToSurface(surfaceObj, out var msg);
      if (surface is null)
      {
        access.AddError("Unsupported Surface", msg);
        return;
      }

      var uvPts = new List<Point2d>();
      var u = 0.0;
      var v = 0.0;

      foreach (var locus in sTwig.NonNullItems)
      {
        // Invalid loci are skipped silently. Loci that cannot be resolved on this surface are also
        // skipped, but each adds a warning.
        if (!locus.IsValid)
        {
          continue;
        }

        if (!locus.ResolveToParameter(surface, out u, out v))
        {
          access.AddWarning("Invalid Locus", "Locus point can not be matched to the surface.");
          continue;
        }

        uvPts.Add(new Point2d(u, v));
      }

      if (uvPts.Count < 2)
      {
        access.AddError("Insufficient Points", "A curve requires at least two interpolation points.");
        return;
      }

      if (closed)
      {
        // If the ends are apart, the first point is appended to close the loop. If they nearly
        // coincide, the last point is snapped onto the first so no near-duplicate point is
        // interpolated.
        if (uvPts[0].DistanceTo(uvPts[uvPts.Count - 1]) > RhinoMath.ZeroTolerance)
        {
          uvPts.Add(uvPts[0]);
        }
        else
        {
          uvPts[uvPts.Count - 1] = uvPts[0];
        }
      }

      var curve = surface.InterpolatedCurveOnSurfaceUV(uvPts, absTol);

      if (curve is null)
      {
        access.AddError("Curve Failed", "Interpolated curve on surface failed.");
        return;
      }

      var length = curve.GetLength();

      // Set output
      access.SetItem(0, curve);
      // A non-finite length is reported as zero.
      access.SetItem(1, RhinoMath.IsValidDouble(length) ? length : 0.0);
    }
  }
}
