/*
 * Holds a coloured triangle or quad in 3D and builds a noise-driven terrain out of such shapes. A
 * triangle stores its third corner twice, which is why IsQuad is simply C != D. Y0, the lowest Y
 * of the corners, is the sort key. Project maps each corner to a 2D point from its transformed X
 * and Z, treating Y as depth. AppendLandscape adds one shape per unit grid cell to a list.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Extensions;
using Grasshopper.Notation;
using Grasshopper.Rhinoceros.Model;
using Grasshopper.Types.Colour;
using Miscellaneous;
using Rhino.Geometry;

namespace Grasshopper.UI.Lander;

public readonly struct Gon : IComparable<Gon>
{
  public readonly Point3d     A;
  public readonly Point3d     B;
  public readonly Point3d     C;
  public readonly Point3d     D;
  /// <summary>
  /// Smallest Y among the four corners; CompareTo orders shapes by this value alone.
  /// </summary>
  public readonly double      Y0;

  public readonly Eto.Drawing.Color Colour;

  public Gon (Eto.Drawing.Color colour, Point3d a, Point3d b, Point3d c) : this (colour, a, b, c, c) { }

  public Gon (Eto.Drawing.Color colour, Point3d a, Point3d b, Point3d c, Point3d d)
  {
    Colour  = colour;
    A       = a;
    B       = b;
    C       = c;
    D       = d;
    Y0      = Math.Min(Math.Min(A.Y, B.Y), Math.Min(C.Y, D.Y));
  }

  public Vector3d Normal => IsQuad ? NormalEstimate(A, B, C, D) : NormalEstimate(A, B, C);

  public BoundingBox BoundingBox
  {
    get
    {
      var x0 = Maths.Min(A.X, B.X, C.X, D.X);
      var x1 = Maths.Max(A.X, B.X, C.X, D.X);
      var y0 = Maths.Min(A.Y, B.Y, C.Y, D.Y);
      var y1 = Maths.Max(A.Y, B.Y, C.Y, D.Y);
      var z0 = Maths.Min(A.Z, B.Z, C.Z, D.Z);
      var z1 = Maths.Max(A.Z, B.Z, C.Z, D.Z);
      return new BoundingBox(x0, y0, z0, x1, y1, z1);
    }
  }

  public bool IsQuad => C != D;

  public int CompareTo (Gon other) => Y0.CompareTo(other.Y0);

  public Gon Transform (Transform transform) => new(Colour, transform*A, transform*B, transform*C, transform*D);

  public void Project (Transform projection, out Eto.Drawing.PointF a, out Eto.Drawing.PointF b, out Eto.Drawing.PointF c, out Eto.Drawing.PointF d)
  {
    var A2 = projection * A;
    var B2 = projection * B;
    var C2 = projection * C;
    var D2 = projection * D;
    a = new Eto.Drawing.PointF((float) A2.X, (float) A2.Z);
    b = new Eto.Drawing.PointF((float) B2.X, (float) B2.Z);
    c = new Eto.Drawing.PointF((float) C2.X, (float) C2.Z);
    d = new Eto.Drawing.PointF((float) D2.X, (float) D2.Z);
  }

  private static Vector3d NormalEstimate (Point3d a, Point3d b, Point3d c)
  {
    // Cross product of (c - a) and (b - a), unitized; its direction follows the corner winding.
    var n = Vector3d.CrossProduct(c - a, b - a);
    n.Unitize();
    return n;
  }
  private static Vector3d NormalEstimate (Point3d a, Point3d b, Point3d c, Point3d d)
  {
    var n1 = Vector3d.CrossProduct(d-a, b-a);
    // Sums the cross products taken at corners a and c, so a non-planar quad gets an averaged
    // normal.
    var n2 = Vector3d.CrossProduct(b-c, d-c);
    var n  = n1 + n2;
    n.Unitize();
    return n;
  }

  public static void AppendLandscape(List<Gon> gons, Interval x, Interval y, double z0, Gradient gradient)
  {
    // Cells span from the floored minimum to the ceilinged maximum, both inclusive: x from 0.3 to
    // 2.7 gives columns i = 0 through 3.
    var x0 = (int) Math.Floor(x.Min);
    var x1 = (int) Math.Ceiling(x.Max);
    var y0 = (int) Math.Floor(y.Min);
    var y1 = (int) Math.Ceiling(y.Max);

    for (var i = x0; i <= x1; i++)
    for (var j = y0; j <= y1; j++)
    {
      var a = new Point3d (i    , j    , z0);
      var b = new Point3d (i + 1, j    , z0);
      var c = new Point3d (i + 1, j + 1, z0);
      var d = new Point3d (i    , j + 1, z0);

      // Each corner's height is simplex noise sampled at a fifth of its grid coordinates, offset
      // by 0.25.
      var ra = Grasshopper.Types.Functions.Standard.SimplexNoise.Generate(0.2*a.X, 0.2*a.Y) + 0.25;
      var rb = Grasshopper.Types.Functions.Standard.SimplexNoise.Generate(0.2*b.X, 0.2*b.Y) + 0.25;
      var rc = Grasshopper.Types.Functions.Standard.SimplexNoise.Generate(0.2*c.X, 0.2*c.Y) + 0.25;
      var rd = Grasshopper.Types.Functions.Standard.SimplexNoise.Generate(0.2*d.X, 0.2*d.Y) + 0.25;

      var r  = 0.25*(ra + rb + rc + rd);

      var r0 = Math.Min(Math.Min(ra, rb), Math.Min(rc, rd));
      var r1 = Math.Max(Math.Max(ra, rb), Math.Max(rc, rd));
      // Cells whose corners are all at or above zero are raised by those heights and coloured by
      // the mean, clamped to at least 0.01. Cells all at or below zero stay flat at z0 and are
      // coloured by the mean, clamped to at most -0.01. Cells straddling zero add nothing.
      if (r0 >= 0)
      {
        a.Z += ra;
        b.Z += rb;
        c.Z += rc;
        d.Z += rd;
        var col = gradient.ColourAt(Math.Max(r, 0.01));
        gons.Add(new Gon(col, a, b, c, d));
      }
      else if (r1 <= 0)
      {
        a = new Point3d(i, j, z0);
        b = new Point3d(i + 1, j, z0);
        c = new Point3d(i + 1, j + 1, z0);
        d = new Point3d(i, j + 1, z0);
        var col = gradient.ColourAt(Math.Min(r, -0.01));
        gons.Add(new Gon(col, a, b, c, d));
      }
    }
  }
}
