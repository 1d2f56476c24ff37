/*
 * Builds a torus surface around a circular axis, optionally roughened by noise. Process limits the
 * tube radius to the axis radius and, for near-zero amplitude, returns the revolution surface
 * directly. Otherwise it rebuilds that surface as a degree 5 NURBS whose control point counts
 * depend on the noise wavelength. It records the surface normal at each control point's Greville
 * point, then moves every control point along its normal by a clipped noise sample. MakePeriodic
 * is a static helper that wraps a surface's control grid into a larger degree 3 surface.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields.Standard;

#pragma warning disable CA1861
#pragma warning disable GH2001

namespace SurfaceComponents.Tubes
{
  [IoId("00000000-f5d5-4117-b1aa-979ad1aa23e5")]
  [Author("JDoe")]
  public sealed class TorusFromAxis : Component
  {
    public TorusFromAxis() : base(new Nomen("Torus From Axis", "Create a toroidal surface from a circular axis and optional lumpiness.", "Surface", "Primitive", 21, Rank.Normal))
    {
    }

    public TorusFromAxis(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCircle("Axis", "Ax", "Torus central axis.").Set(new Circle(3));

      inputs.AddNumber("Radius", "Rd", "Radius around central axis.").Set(1.0);

      inputs.AddNumber("Noise Wavelength", "Nw", "The wavelength of surface noise.").Set(1.0);
      inputs.AddNumber("Noise Amplitude", "Na", "The amplitude of surface noise. When not zero, the output is a degree 5 NURBS surface.").Set(0.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Torus", "Tr", "Toroidal surface.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Circle axis);
      access.GetItem(1, out double radius);
      access.GetItem(2, out double wavelength);
      access.GetItem(3, out double amplitude);

      // For example, an axis radius of 3 and a radius of 5 give a minor radius of 3. Later steps
      // still use the unclamped radius.
      double rad = Math.Min(radius, axis.Radius);
      var torus = new Torus(axis.Plane, axis.Radius, rad);
      // Amplitudes below 1e-8 in magnitude count as zero, and the exact revolution surface is
      // returned.
      if (Math.Abs(amplitude) < 1.0E-08)
      {
        var srf = torus.ToRevSurface();
        access.SetItem(0, srf);
        return;
      }

      // Despite their names, these are circumferences. With the defaults (axis 3, radius 1), they
      // are 2π·4 ≈ 25.13 and 2π ≈ 6.28.
      double radiusCenter = (2 * Math.PI) * (axis.Radius + radius);
      double radiusSurface = (2 * Math.PI) * radius;

      // This gives about two points per wavelength, with floors of 32 and 12. At wavelength 1 the
      // counts are (int)50.27 = 50 and (int)12.57 = 12.
      int pointCountCenter = Math.Max(32, (int)(radiusCenter * 2.0 / wavelength));
      int pointCountSurface = Math.Max(12, (int)(radiusSurface * 2.0 / wavelength));

      var rev = torus.ToRevSurface().Rebuild(5, 5, pointCountCenter, pointCountSurface);

      // The field is defined on world XY and is sampled below at control point positions in world
      // coordinates.
      var field = new SimplexScalarField(Plane.WorldXY, 1, -amplitude, amplitude, 0.5, wavelength, 0.5);

      // All normals are collected before any point moves, because moving control points changes
      // the surface and would alter the later normals.
      var normals = new Vector3d[rev.Points.CountU][];
      for (int i = 0; i < rev.Points.CountU; i++)
      {
        // Cancellation is checked once per row, so a cancel takes effect between rows.
        access.Solution.Token.ThrowIfCancellationRequested();
        normals[i] = new Vector3d[rev.Points.CountV];
        for (int j = 0; j < rev.Points.CountV; j++)
        {
          // Greville points are read at each control point's own indices.
          var gp = rev.Points.GetGrevillePoint(i, j);
          normals[i][j] = rev.NormalAt(gp.X, gp.Y);
        }
      }

      for (int i = 0; i < rev.Points.CountU; i++)
      {
        access.Solution.Token.ThrowIfCancellationRequested();
        for (int j = 0; j < rev.Points.CountV; j++)
        {
          rev.Points.GetPoint(i, j, out var point);

          double h = field.ScalarAt(point);
          // Each offset is clipped to [-radius, |amplitude|], so inward motion never exceeds the
          // input radius. For example, with radius 0.3 and amplitude 0.5, a sample of -0.4 becomes
          // -0.3.
          h = h.Clip(-radius, Math.Abs(amplitude));
          point += normals[i][j] * h;
          rev.Points.SetPoint(i, j, point);
        }
      }

      access.SetItem(0, rev);
    }

    /// <summary>
    /// Builds an (m+3) by (n+3) grid, with indices running from -1 to m+1 and from -1 to n+1 and
    /// wrapped back into range by Maths.Wrap. Rows and columns near the edges therefore repeat ones
    /// from the opposite side before fitting a degree 3 surface.
    /// </summary>
    public static NurbsSurface MakePeriodic(NurbsSurface surface)
    {
      int m = surface.Points.CountU;
      int n = surface.Points.CountV;

      int mp = m + 3;
      int np = n + 3;

      var points = new List<Point3d>();

      for (int i = -1; i < mp - 1; i++)
      {
        for (int j = -1; j < np - 1; j++)
        {
          int ii = Maths.Wrap(i, 0, m);
          int jj = Maths.Wrap(j, 0, n);

          surface.Points.GetPoint(ii, jj, out var point);
          points.Add(point);
        }
      }

      return NurbsSurface.CreateFromPoints(points, mp, np, 3, 3);
    }
  }
}
