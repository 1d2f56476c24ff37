/*
 * Draws Rhino geometry onto a 2D Eto Graphics surface. Lines, circles and arcs are split where
 * they cross the world XY plane, and each piece is drawn with the hidden pen if it lies below Z =
 * 0 and with the visible pen otherwise; passing a null pen skips those pieces. The public Draw3D
 * methods do the splitting and pick the pen, then pass each piece to the internal Draw3DDirect
 * overloads, which sample it into points converted with ToPointF. Arcs fall back to the circle
 * overload and curves to the polyline overload. Grids and line bundles are built from interpolated
 * endpoints, and meshes are filled one facet at a time in depth order.
 */
using Eto.Drawing;

using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino.Display;

namespace Grasshopper2.Extensions
{
  public static class Graphics3DExtensionMethods
  {
    /// <summary>
    /// One mesh face ready for filling. Z is the largest of the four corner Z values and is used
    /// only as the depth key when Draw3DMesh sorts the facets.
    /// </summary>
    private struct Facet
    {
      public readonly float Z;
      public readonly Color Colour;
      public readonly Point3f A;
      public readonly Point3f B;
      public readonly Point3f C;
      public readonly Point3f D;

      /// <summary>
      /// A triangle is stored as a quad whose D repeats C, so Draw3DMesh can tell it apart by
      /// comparing C and D.
      /// </summary>
      public Facet(Point3f a, Point3f b, Point3f c, Color colour)
      : this (a,b,c,c,colour)
      {

      }
      public Facet(Point3f a, Point3f b, Point3f c, Point3f d, Color colour)
      {
        A = a;
        B = b;
        C = c;
        D = d;
        Colour = colour;
        Z = Maths.Max(a.Z, b.Z, c.Z, d.Z);
      }
    }


    internal static void Draw3DDirect(Graphics graphics, Line line, Pen pen)
    {
      PointF P = line.From.ToPointF();
      PointF Q = line.To.ToPointF();
      graphics.DrawLine(pen, P, Q);
    }
    internal static void Draw3DDirect(Graphics graphics, Polyline polyline, Pen pen)
    {
      PointF[] points = new PointF[polyline.Count];
      for (int i = 0; i < polyline.Count; i++)
      {
        points[i] = polyline[i].ToPointF();
      }
      using (GraphicsPath gp = new GraphicsPath())
      {
        gp.AddLines(points);
        graphics.DrawPath(pen, gp);
      }
    }

    /// <summary>
    /// Places one vertex per four units of circumference, evenly spaced around the full turn. For
    /// example, a circumference of 40 gives n = 10 and a step of 2π/10. DrawPolygon closes the
    /// outline, so the start point is not repeated.
    /// </summary>
    internal static void Draw3DDirect(Graphics graphics, Circle circle, Pen pen)
    {
      int n = (int)(circle.Circumference * 0.25);
      PointF[] points = new PointF[n];
      double delta = Maths.TwoPi / n;
      for (int i = 0; i < n; i++)
      {
        Point3d p = circle.PointAt(i * delta);
        points[i] = p.ToPointF();
      }
      graphics.DrawPolygon(pen, points);
    }
    internal static void Draw3DDirect(Graphics graphics, Arc arc, Pen pen)
    {
      if (arc.IsCircle)
      {
        Circle circle = new Circle(arc.Plane, arc.Radius);
        Draw3DDirect(graphics, circle, pen);
        return;
      }

      // Uses one sample per four units of arc length, clipped to between 2 and 360. For example, a
      // length of 100 gives n = 25 and samples at 0, 1/24, …, 1 of the angle domain.
      int n = (int)(arc.Length * 0.25);
      n = n.Clip(2, 360);
      PointF[] points = new PointF[n];
      // The step is 1/(n - 1), so the last point (i = n - 1) lands on the arc's end.
      double t = 1.0 / (n - 1);
      Interval domain = arc.AngleDomain;
      for (int i = 0; i < points.Length; i++)
      {
        double u = domain.ParameterAt(i * t);
        Point3d p = arc.PointAt(u);
        points[i] = p.ToPointF();
      }
      GraphicsPath gp = new GraphicsPath();
      gp.AddLines(points);
      graphics.DrawPath(pen, gp);
      gp.Dispose();
    }
    /// <summary>
    /// Flattens the curve span by span into one polyline. A linear span adds only its end point;
    /// any other span adds evenly spaced interior points and then its exact end point, so
    /// consecutive spans join without gaps.
    /// </summary>
    internal static void Draw3DDirect(Graphics graphics, Curve curve, Pen pen)
    {
      // 1000 is only the initial capacity; the polyline grows beyond it if needed.
      Polyline polyline = new Polyline(1000);
      polyline.Add(curve.PointAtStart);
      for (int i = 0; i < curve.SpanCount; i++)
      {
        Interval subDomain = curve.SpanDomain(i);
        NurbsCurve nurbs = curve.ToNurbsCurve(subDomain);
        if (nurbs.IsLinear(0.001))
        {
          polyline.Add(nurbs.PointAtEnd);
          continue;
        }

        Interval domain = nurbs.Domain;
        // One step per five units of span length, with at least one step so the span's end point
        // is always added.
        int steps = Math.Max(1, (int)(nurbs.GetLength() * 0.2));
        for (int j = 1; j <= steps; j++)
        {
          if (j == steps)
          {
            polyline.Add(nurbs.PointAtEnd);
            break;
          }

          double t = (double)j / steps;
          t = domain.ParameterAt(t);
          polyline.Add(nurbs.PointAt(t));
        }
      }

      Draw3DDirect(graphics, polyline, pen);
    }

    /// <summary>
    /// A line whose endpoints lie on opposite sides of Z = 0 is cut at the crossing. Each piece
    /// then takes the hidden pen if its mean Z is negative. An endpoint exactly at Z = 0 counts as
    /// both sides, so that line is not cut.
    /// </summary>
    public static void Draw3DLine(this Graphics graphics, Line line, Pen visiblePen, Pen hiddenPen)
    {
      double z0 = line.FromZ;
      double z1 = line.ToZ;

      Line[] lines;
      if ((z0 >= 0 && z1 >= 0)
      || (z0 <= 0 && z1 <= 0))
      {
        lines = new[] { line };
      }
      else
      {
        double abs0 = Math.Abs(z0);
        double abs1 = Math.Abs(z1);
        // Linear interpolation to the zero crossing. For example, with z0 = 2 and z1 = -6, t = 2/8
        // = 0.25, and the point's Z is 2 + 0.25·(-8) = 0.
        double t = abs0 / (abs0 + abs1);
        Point3d pt = line.PointAt(t);
        lines = new[]
        {
          new Line(line.From, pt),
          new Line(pt, line.To)
        };
      }

      foreach (Line lin in lines)
      {
        if (0.5 * (lin.FromZ + lin.ToZ) < 0.0)
        {
          if (hiddenPen != null)
            Draw3DDirect(graphics, lin, hiddenPen);
        }
        else
        {
          if (visiblePen != null)
            Draw3DDirect(graphics, lin, visiblePen);
        }
      }
    }

    public static void Draw3DCircle(this Graphics graphics, Circle circle, Pen visiblePen, Pen hiddenPen)
    {
      // Only a secant result, where the circle crosses the plane at two parameters, causes a
      // split. Tangent, coincident or missing intersections draw the circle as one piece.
      PlaneCircleIntersection result = Intersection.PlaneCircle(Plane.WorldXY, circle, out double a, out double b);
      Arc[] arcs;
      if (result == PlaneCircleIntersection.Secant)
      {
        Point3d A = circle.PointAt(a);
        Point3d B = circle.PointAt(b);
        Vector3d T = circle.TangentAt(a);
        // Both arcs run from A to B but leave A in opposite tangent directions, so together they
        // cover the two halves on either side of the plane. Each half is classified by its
        // midpoint.
        arcs = new[]
        {
          new Arc(A, +T, B),
          new Arc(A, -T, B)
        };
      }
      else
      {
        arcs = new[]
        {
          new Arc(circle, Maths.TwoPi)
        };
      }

      foreach (Arc arc in arcs)
      {
        if (arc.MidPoint.Z < 0.0)
        {
          if (hiddenPen != null)
            Draw3DDirect(graphics, arc, hiddenPen);
        }
        else
        {
          if (visiblePen != null)
            Draw3DDirect(graphics, arc, visiblePen);
        }
      }
    }

    public static void Draw3DArc(this Graphics graphics, Arc arc, Pen visiblePen, Pen hiddenPen)
    {
      var arcs = new List<Arc>();

      Circle circle = new Circle(arc);
      // The arc's whole supporting circle is intersected with the plane, and only crossings inside
      // the arc's angle domain are used as cut points.
      if (Intersection.PlaneCircle(Plane.WorldXY, circle, out double a, out double b) == PlaneCircleIntersection.Secant)
      {
        bool ahit = arc.AngleDomain.IncludesParameter(a, true);
        bool bhit = arc.AngleDomain.IncludesParameter(b, true);
        // When both crossings fall on the arc, they are ordered so the arc is cut from its start
        // towards its end.
        if (ahit && bhit && b < a)
        {
          double swap = a;
          a = b;
          b = swap;
        }

        Point3d A = arc.PointAt(a);
        Point3d B = arc.PointAt(b);

        if (ahit == false && bhit == false)
        {
          arcs.Add(arc);
        }
        else
        {
          // sp and t track the start point and start tangent of the next piece. After each cut
          // they move to the cut point, so every new piece continues along the original arc.
          // Pieces shorter than 1e-4 are skipped.
          Point3d sp = arc.StartPoint;
          Vector3d t = arc.TangentAt(arc.StartAngle);
          if (ahit && sp.DistanceTo(A) > 1e-4)
          {
            arcs.Add(new Arc(sp, t, A));
            sp = A;
            t = arc.TangentAt(a);
          }
          if (bhit && sp.DistanceTo(B) > 1e-4)
          {
            arcs.Add(new Arc(sp, t, B));
            sp = B;
            t = arc.TangentAt(b);
          }
          if (sp.DistanceTo(arc.EndPoint) > 1e-4)
          {
            arcs.Add(new Arc(sp, t, arc.EndPoint));
          }
        }
      }
      else
      {
        arcs.Add(arc);
      }

      foreach (Arc arc2 in arcs)
      {
        if (arc2.MidPoint.Z < 0.0)
        {
          if (hiddenPen != null)
            Draw3DDirect(graphics, arc2, hiddenPen);
        }
        else
        {
          if (visiblePen != null)
            Draw3DDirect(graphics, arc2, visiblePen);
        }
      }
    }

    /// <summary>
    /// Draws lineCount + 1 lines in each direction across the square [-span, span] on the XY plane,
    /// after transforming their endpoints. For example, lineCount 4 and span 10 place lines at -10,
    /// -5, 0, 5 and 10.
    /// </summary>
    public static void Draw3DGrid(this Graphics graphics, Color colour, float width, int lineCount, float span, Transform transform)
    {
      Pen pen = new Pen(colour, width);
      for (int i = 0; i <= lineCount; i++)
      {
        double d = (double)i / (double)lineCount;
        d = -span + 2 * d * span;

        Point3d A = new Point3d(-span, d, 0);
        Point3d B = new Point3d(+span, d, 0);
        Point3d C = new Point3d(d, -span, 0);
        Point3d D = new Point3d(d, +span, 0);

        A.Transform(transform);
        B.Transform(transform);
        C.Transform(transform);
        D.Transform(transform);

        graphics.DrawLine(pen, A.ToPointF(), B.ToPointF());
        graphics.DrawLine(pen, C.ToPointF(), D.ToPointF());
      }
      pen.Dispose();
    }
    public static void DrawFading3DGrid(this Graphics graphics, Color colour, float width, int lineCount, float span, Transform transform)
    {
      for (int i = 0; i <= lineCount; i++)
      {
        double d = (double)i / (double)lineCount;
        double c = -span + 2 * d * span;
        // Intensity peaks at 1 for the middle line (d = 0.5) and falls linearly to 0 at the outer
        // lines (d = 0 or 1). It scales the colour's own alpha.
        double intensity = 1 - Math.Abs(1 - 2 * d);

        Point3d A = new Point3d(-span, c, 0);
        Point3d B = new Point3d(+span, c, 0);
        Point3d C = new Point3d(c, -span, 0);
        Point3d D = new Point3d(c, +span, 0);

        A.Transform(transform);
        B.Transform(transform);
        C.Transform(transform);
        D.Transform(transform);

        Color c1 = new Color(colour, colour.A * (float)intensity);
        // The second colour is fully transparent, so each line is passed a transparent end colour
        // to fade towards.
        Color c2 = new Color(colour, 0.0f);

        graphics.DrawFadingLine(c1, c2, A.ToPointF(), B.ToPointF(), width);
        graphics.DrawFadingLine(c1, c2, C.ToPointF(), D.ToPointF(), width);
      }
    }

    /// <summary>
    /// Connects matching points along edge Corner0→Corner1 and edge Corner2→Corner3, giving
    /// lineCount + 1 lines. i = 0 joins Corner0 to Corner2 and i = lineCount joins Corner1 to
    /// Corner3.
    /// </summary>
    public static void DrawLineBundle(this Graphics graphics, Color colour, float width, int lineCount, BundleCorners corners)
    {
      Pen pen = new Pen(colour, width);
      for (int i = 0; i <= lineCount; i++)
      {
        float t = (float)i / (float)lineCount;
        PointF A = corners.Corner0 + (t * (corners.Corner1 - corners.Corner0));
        PointF B = corners.Corner2 + (t * (corners.Corner3 - corners.Corner2));
        graphics.DrawLine(pen, A, B);
      }
      pen.Dispose();
    }
    public static void DrawFadingLineBundle(this Graphics graphics, Color colour, float width, int lineCount, BundleCorners corners)
    {
      // cen is the middle of the bundle, and distance is half the gap between the two edge
      // midpoints. This distance is the reference for the fade.
      PointF O0 = 0.5f * (corners.Corner0 + corners.Corner1);
      PointF O1 = 0.5f * (corners.Corner2 + corners.Corner3);
      PointF cen = 0.5f * (O0 + O1);
      float distance = cen.Distance(O0);
      for (int i = 0; i <= lineCount; i++)
      {
        float t = (float)i / (float)lineCount;
        PointF A = corners.Corner0 + (t * (corners.Corner1 - corners.Corner0));
        PointF B = corners.Corner2 + (t * (corners.Corner3 - corners.Corner2));
        PointF P = 0.5f * (A + B);
        float d = P.Distance(cen);
        // The alpha falls from 1 for a line whose midpoint is at cen down to 0 once the midpoint
        // is as far from cen as the edge midpoints are, with clipping past that.
        float f = (1.0f - (d / distance)).Clip(0.0f, 1.0f);
        Color c = new Color(colour, f);

        graphics.DrawFadingLine(c, A, B, width);
      }
    }

    public static void Draw3DWireFrame(this Graphics graphics, RectangleF bounds, Color colour, params (Line, Vector3d, Vector3d)[] edges)
    {
      float hx = bounds.Center.X;
      float hy = bounds.Center.Y;
      // Coordinates are treated as fractions of the smaller bounds side and centred on the bounds.
      // Y is negated so positive Y points up on screen.
      float sc = Math.Min(bounds.Width, bounds.Height);

      foreach ((Line ln, Vector3d tA, Vector3d tB) in edges)
      {
        Point3d A = ln.From;
        Point3d B = ln.To;
        Vector3d n1 = tA;
        Vector3d n2 = tB;

        PointF a = new PointF((float)A.X * sc + hx, (float)A.Y * -sc + hy);
        PointF b = new PointF((float)B.X * sc + hx, (float)B.Y * -sc + hy);
        float thickness = 0.1f;
        // The stroke width depends on the two vectors. If either is tiny, it stays 0.1. If their Z
        // signs differ, it is 1. If both are non-negative, it is 0.2. If both are negative, it is
        // 0.5.
        if (n1.IsTiny() == false && n2.IsTiny() == false)
        {
          bool u = n1.Z >= 0;
          bool v = n2.Z >= 0;
          if (u != v)
            thickness = 1f;
          else if (u == true)
            thickness = 0.2f;
          else
            thickness = 0.5f;
        }

        using (Pen pen = new Pen(colour, thickness))
        {
          pen.LineCap = PenLineCap.Round;
          graphics.DrawLine(pen, a, b);
        }
      }

    }

    public static void Draw3DMesh(this Graphics graphics, Mesh mesh, Transform projection)
    {
      // The projection is applied to a copy, so the caller's mesh is not changed.
      mesh = mesh.DuplicateMesh();
      mesh.Transform(projection);

      var faces = new List<Facet>();
      foreach (MeshFace face in mesh.Faces)
      {
        Point3f a = mesh.Vertices[face.A];
        Point3f b = mesh.Vertices[face.B];
        Point3f c = mesh.Vertices[face.C];
        Point3f d = mesh.Vertices[face.D];
        // Each facet takes the colour of its first vertex, so the mesh needs vertex colours for
        // every vertex that faces reference.
        Color colour = mesh.VertexColors[face.A].ToEto();
        faces.Add(new Facet(a, b, c, d, colour));
      }
      // Facets are sorted by ascending depth key and filled in that order. Facets with larger Z
      // are painted later and cover the ones beneath them.
      faces.Sort((a, b) => a.Z.CompareTo(b.Z));

      foreach (var facet in faces)
      {
        PointF p = new PointF(facet.A.X, facet.A.Y);
        PointF q = new PointF(facet.B.X, facet.B.Y);
        PointF r = new PointF(facet.C.X, facet.C.Y);
        PointF s = new PointF(facet.D.X, facet.D.Y);

        // Triangles have identical C and D and are filled with three points. A quad whose C and D
        // project to the same XY point is also filled as a triangle.
        if (r.Equals(s))
          graphics.FillPolygon(facet.Colour, new PointF[] { p, q, r });
        else
          graphics.FillPolygon(facet.Colour, new PointF[] { p, q, r, s });
      }
    }
  }
}
