/*
 * Draws RhinoCommon geometry onto an Eto Graphics by sampling it into points, turning them into
 * PointF and stroking lines, paths or polygons. The Draw3DDirect overloads do the drawing; the
 * public Draw3D line, circle and arc methods first cut their shape where it crosses the world XY
 * plane. Each piece whose midpoint has negative Z uses the hidden pen, and the rest use the
 * visible pen. A null pen skips its pieces. The grid, bundle, wireframe and mesh methods draw
 * families of lines or filled facets, and the wireframe and mesh methods apply their own
 * projection first.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Extensions
{
  public static class Graphics3DExtensionMethods
  {
    internal static void Draw3DDirect(Graphics graphics, Line line, Pen pen)
    {
      var a = line.From.ToPointF();
      var b = line.To.ToPointF();
      graphics.DrawLine(pen, a, b);
    }

    /// <summary>
    /// The points are added as one open path of joined lines, so the last point is not linked back
    /// to the first.
    /// </summary>
    internal static void Draw3DDirect(Graphics graphics, Polyline polyline, Pen pen)
    {
      var floats = new PointF[polyline.Count];
      for (var i = 0; i < polyline.Count; i++)
        floats[i] = polyline[i].ToPointF();

      using var outline = new GraphicsPath();
      outline.AddLines(floats);
      graphics.DrawPath(pen, outline);
    }

    internal static void Draw3DDirect(Graphics graphics, Circle circle, Pen pen)
    {
      // One sample per 4 units of circumference: radius 10 gives about 62.8, so 15 points spaced
      // 2π/15 apart, closed by DrawPolygon.
      var count = (int)(circle.Circumference * 0.25);
      var floats = new PointF[count];
      var angle = 2.0 * Math.PI / count;
      for (var i = 0; i < count; i++)
      {
        var point = circle.PointAt(i * angle);
        floats[i] = point.ToPointF();
      }

      graphics.DrawPolygon(pen, floats);
    }

    internal static void Draw3DDirect(Graphics graphics, Arc arc, Pen pen)
    {
      // A full arc is drawn as a circle so that its outline comes out closed.
      if (arc.IsCircle)
      {
        var circle = new Circle(arc.Plane, arc.Radius);
        Draw3DDirect(graphics, circle, pen);
        return;
      }

      // One sample per 4 units of length, kept within 2 to 360. At least 2 samples are needed so
      // that the step 1/(n-1) exists and both ends are reached: length 100 gives 25 samples at
      // normalised steps of 1/24, mapped into the angle domain.
      var sampleCount = (int)(arc.Length * 0.25);
      sampleCount = sampleCount.Clip(2, 360);
      var floats = new PointF[sampleCount];
      var stepSize = 1.0 / (sampleCount - 1);
      var angleDomain = arc.AngleDomain;
      for (var i = 0; i < floats.Length; i++)
      {
        var angle = angleDomain.ParameterAt(i * stepSize);
        var point = arc.PointAt(angle);
        floats[i] = point.ToPointF();
      }

      var outline = new GraphicsPath();
      outline.AddLines(floats);
      graphics.DrawPath(pen, outline);
      outline.Dispose();
    }

    internal static void Draw3DDirect(Graphics graphics, Curve curve, Pen pen)
    {
      // The start point goes in first. Each span then appends points up to its own end, so
      // neighbouring spans share one point rather than two.
      var polyline = new Polyline(1000);
      polyline.Add(curve.PointAtStart);
      for (var i = 0; i < curve.SpanCount; i++)
      {
        var domain = curve.SpanDomain(i);
        var span = curve.ToNurbsCurve(domain);
        // A span that is straight within 0.001 adds only its end point.
        if (span.IsLinear(0.001))
        {
          polyline.Add(span.PointAtEnd);
          continue;
        }

        // Try to capture the true length of the primitive.
        var subdomain = span.Domain;
        // About one division per 5 units of span length, never fewer than 1. A span 12 long gets
        // 2: j=1 adds the point at half the span domain, and j=2 adds PointAtEnd directly instead
        // of evaluating a parameter.
        var divisions = Math.Max(1, (int)(span.GetLength() * 0.2));
        for (var j = 1; j <= divisions; j++)
        {
          if (j == divisions)
          {
            polyline.Add(span.PointAtEnd);
            break;
          }

          var value = (double)j / divisions;
          value = subdomain.ParameterAt(value);
          polyline.Add(span.PointAt(value));
        }
      }

      Draw3DDirect(graphics, polyline, pen);
    }

    public static void Draw3DLine(this Graphics graphics, Line line, Pen visiblePen, Pen hiddenPen)
    {
      double a = line.FromZ;
      double b = line.ToZ;

      Line[] lines;
      // Both ends are on the same side of Z=0, or touch it, so the line stays whole.
      if (a >= 0 && b >= 0 || a <= 0 && b <= 0)
      {
        lines = [line];
      }
      else
      {
        // The fraction along the line where Z reaches zero: FromZ -1 and ToZ 3 give 1/4, so mid
        // lies a quarter of the way along.
        var factor = Math.Abs(a) / (Math.Abs(a) + Math.Abs(b));
        var mid = line.PointAt(factor);

        lines =
        [
          new Line(line.From, mid),
          new Line(mid, line.To),
        ];
      }

      foreach (var test in lines)
      {
        // The average Z decides the pen. A split half has Z=0 at mid, so its other end decides.
        if (0.5 * (test.FromZ + test.ToZ) < 0)
        {
          if (hiddenPen is not null)
            Draw3DDirect(graphics, test, hiddenPen);
        }
        else
        {
          if (visiblePen is not null)
            Draw3DDirect(graphics, test, visiblePen);
        }
      }
    }

    public static void Draw3DCircle(this Graphics graphics, Circle circle, Pen visiblePen, Pen hiddenPen)
    {
      // A secant result yields the circle parameters of the two points where the circle crosses
      // Z=0.
      var intersect = Intersection.PlaneCircle(Plane.WorldXY, circle,
        out var first, out var second);

      Arc[] arcs;
      if (intersect == PlaneCircleIntersection.Secant)
      {
        var a = circle.PointAt(first);
        var b = circle.PointAt(second);
        // Both arcs run from a to b, one leaving along the tangent and one against it, giving the
        // two complementary parts on either side of the plane.
        var v = circle.TangentAt(first);
        arcs =
        [
          new Arc(a, v, b),
          new Arc(a, -v, b),
        ];
      }
      else
      {
        // A circle that does not cut the plane is drawn whole and judged by its midpoint.
        arcs = [new Arc(circle, 2.0 * Math.PI)];
      }

      foreach (var arc in arcs)
      {
        if (arc.MidPoint.Z < 0)
        {
          if (hiddenPen is not null)
            Draw3DDirect(graphics, arc, hiddenPen);
        }
        else
        {
          if (visiblePen is not null)
            Draw3DDirect(graphics, arc, visiblePen);
        }
      }
    }

    public static void Draw3DArc(this Graphics graphics, Arc arc, Pen visiblePen, Pen hiddenPen)
    {
      var wholes = new List<Arc>();
      var circle = new Circle(arc);
      var intersect = Intersection.PlaneCircle(Plane.WorldXY, circle,
        out var first, out var second);

      if (intersect == PlaneCircleIntersection.Secant)
      {
        // Each crossing counts only if it lies strictly inside the arc's angle domain, so a
        // crossing at an arc end does not split it.
        var planeInside = arc.AngleDomain.IncludesParameter(first, true);
        var planeOutside = arc.AngleDomain.IncludesParameter(second, true);

        var i = arc.PointAt(first);
        var j = arc.PointAt(second);

        if (!planeInside && !planeOutside)
        {
          wholes.Add(arc);
        }
        else
        {
          // p and m track the start point and start tangent of the next piece. Pieces are cut at
          // the first crossing, then the second, then run to the end. Pieces shorter than 0.0001
          // are skipped.
          var p = arc.StartPoint;
          var m = arc.TangentAt(arc.StartAngle);

          if (planeInside && p.DistanceTo(i) > 0.0001)
          {
            wholes.Add(new Arc(p, m, i));
            p = i;
            m = arc.TangentAt(first);
          }

          if (planeOutside && p.DistanceTo(j) > 0.0001)
          {
            wholes.Add(new Arc(p, m, j));
            p = j;
            m = arc.TangentAt(second);
          }

          if (p.DistanceTo(arc.EndPoint) > 0.0001)
            wholes.Add(new Arc(p, m, arc.EndPoint));
        }
      }
      else
      {
        wholes.Add(arc);
      }

      foreach (var whole in wholes)
      {
        if (whole.MidPoint.Z < 0)
        {
          if (hiddenPen is not null)
            Draw3DDirect(graphics, whole, hiddenPen);
        }
        else
        {
          if (visiblePen is not null)
            Draw3DDirect(graphics, whole, visiblePen);
        }
      }
    }

    public static void Draw3DGrid(this Graphics graphics, Color colour, float width,
      int lineCount, float span, Transform transform)
    {
      var pen = new Pen(colour, width);
      for (var i = 0; i <= lineCount; i++)
      {
        // f runs from -span to span in lineCount+1 steps: lineCount 4 and span 10 give -10, -5, 0,
        // 5, 10. Each step yields one line parallel to X and one parallel to Y in the XY plane
        // before the transform.
        var f = (double)i / lineCount;
        f = -span + 2 * f * span;
        var a = new Point3d(-span, f, 0.0);
        var b = new Point3d(span, f, 0.0);
        var c = new Point3d(f, -span, 0.0);
        var d = new Point3d(f, span, 0.0);
        a.Transform(transform);
        b.Transform(transform);
        c.Transform(transform);
        d.Transform(transform);
        graphics.DrawLine(pen, a.ToPointF(), b.ToPointF());
        graphics.DrawLine(pen, c.ToPointF(), d.ToPointF());
      }

      pen.Dispose();
    }

    public static void DrawFading3DGrid(this Graphics graphics, Color colour, float width,
      int lineCount, float span, Transform transform)
    {
      for (var i = 0; i <= lineCount; i++)
      {
        var a = (double)i / lineCount;
        var c = -span + 2 * a * span;
        // A triangular weight, 0 at the outer lines and 1 at the middle: a=0.25 gives 0.5. It
        // scales the colour's alpha, and each line is passed with a fully transparent copy of the
        // colour.
        var d = 1.0 - Math.Abs(1.0 - 2.0 * a);
        var p = new Point3d(-span, c, 0.0);
        var q = new Point3d(span, c, 0.0);
        var r = new Point3d(c, -span, 0.0);
        var s = new Point3d(c, span, 0.0);
        p.Transform(transform);
        q.Transform(transform);
        r.Transform(transform);
        s.Transform(transform);

        var tempMain = new Color(colour, colour.A * (float)d);
        var tempFade = new Color(colour, 0);
        graphics.DrawFadingLine(tempMain, tempFade, p.ToPointF(), q.ToPointF(), width);
        graphics.DrawFadingLine(tempMain, tempFade, r.ToPointF(), s.ToPointF(), width);
      }
    }

    public static void DrawLineBundle(this Graphics graphics, Color colour, float width, int lineCount,
      BundleCorners corners)
    {
      var pen = new Pen(colour, width);

      for (var i = 0; i <= lineCount; i++)
      {
        var f = (float)i / lineCount;
        // Each line joins matching fractions along edge Corner0→Corner1 and edge Corner2→Corner3.
        // There are lineCount+1 lines, including both f=0 and f=1.
        var a = corners.Corner0 + f * (corners.Corner1 - corners.Corner0);
        var b = corners.Corner2 + f * (corners.Corner3 - corners.Corner2);
        graphics.DrawLine(pen, a, b);
      }

      pen.Dispose();
    }

    public static void DrawFadingLineBundle(this Graphics graphics, Color colour, float width,
      int lineCount, BundleCorners corners)
    {
      var center1 = 0.5f * (corners.Corner0 + corners.Corner1);
      var center2 = 0.5f * (corners.Corner2 + corners.Corner3);
      var center = 0.5f * (center1 + center2);
      // range is the distance from the overall centre to the midpoint of Corner0 and Corner1.
      var range = center.Distance(center1);
      for (var i = 0; i <= lineCount; i++)
      {
        var f = (float)i / lineCount;
        var a = corners.Corner0 + f * (corners.Corner1 - corners.Corner0);
        var b = corners.Corner2 + f * (corners.Corner3 - corners.Corner2);
        var center3 = 0.5f * (a + b);
        var distance = center3.Distance(center);

        // Alpha falls off linearly with the distance of a line's midpoint from the centre. A line
        // at half of range gets 0.5, and lines at or beyond range get 0.
        var alpha = (1.0f - distance / range).Clip(0.0f, 1.0f);
        graphics.DrawFadingLine(new Color(colour, alpha), a, b, width);
      }
    }

    public static void Draw3DWireFrame(this Graphics graphics,
      RectangleF bounds, Color colour,
      params (Line Edge, Vector3d VisibilityA, Vector3d VisibilityB)[] edges)
    {
      // Get rid of a 2D feel.
      var projection = Transform.Identity;
      // M32 sits in the projective row, so for a point the weight becomes 1 - 0.5·z and x, y are
      // divided by it. z=1 doubles them, and z=-1 scales them by 2/3.
      projection.M32 = -0.5;

      // Rescale.
      var cx = bounds.Center.X;
      var cy = bounds.Center.Y;
      // Coordinates are scaled by the smaller side of the bounds around its centre, with Y
      // flipped. In a 200×100 box, (0.5, 0.5) lands 50 right of the centre and 50 above it.
      var scale = Math.Min(bounds.Width, bounds.Height);

      foreach (var edge in edges)
      {
        var a = edge.Edge.From;
        var b = edge.Edge.To;
        var visibilityA = edge.VisibilityA;
        var visibilityB = edge.VisibilityB;

        a.Transform(projection);
        b.Transform(projection);
        visibilityA.Transform(projection);
        visibilityB.Transform(projection);

        var a2 = new PointF((float)a.X * scale + cx, (float)a.Y * -scale + cy);
        var b2 = new PointF((float)b.X * scale + cx, (float)b.Y * -scale + cy);

        // Pen width encodes visibility. It is 0.1 if either vector is tiny, 2 if their Z signs
        // differ (an outline edge), 1 if both face +Z, and 0.5 if both face away.
        var strength = 0.1f;
        if (!visibilityA.IsTiny() && !visibilityB.IsTiny())
        {
          var isCameraA = visibilityA.Z >= 0.0;
          var isCameraB = visibilityB.Z >= 0.0;
          if (isCameraA != isCameraB)
            strength = 2.0f;
          else if (isCameraA)
            strength = 1.0f;
          else
            strength = 0.5f;
        }

        using var pen = new Pen(colour, strength);
        graphics.DrawLine(pen, a2, b2);
      }
    }

    public static void Draw3DMesh(this Graphics graphics, Mesh mesh, Transform projection)
    {
      // The mesh is duplicated before transforming, so the caller's mesh is left unchanged.
      mesh = mesh.DuplicateMesh();
      mesh.Transform(projection);

      // This is the painter algorithm at work.
      var facets = new List<Facet>();
      foreach (var face in mesh.Faces)
      {
        var a = mesh.Vertices[face.A];
        var b = mesh.Vertices[face.B];
        var c = mesh.Vertices[face.C];
        var d = mesh.Vertices[face.D];
        // Each face takes the colour of its A vertex, so the mesh needs a vertex colour for every
        // vertex index used.
        var colour = mesh.VertexColors[face.A].ToEto();
        facets.Add(new Facet(a, b, c, d, colour));
      }

      // Inefficient, but doesn't matter for anticipated scale.
      facets.Sort((a, b) => a.Z.CompareTo(b.Z));
      foreach (var facet in facets)
      {
        var a = new PointF(facet.A.X, facet.A.Y);
        var b = new PointF(facet.B.X, facet.B.Y);
        var c = new PointF(facet.C.X, facet.C.Y);
        var d = new PointF(facet.D.X, facet.D.Y);
        // Triangle faces repeat C as D. This test compares the projected points, so any face whose
        // C and D land on the same PointF is filled as a triangle.
        if (c.Equals(d))
          graphics.FillPolygon(facet.Colour, [a, b, c]);
        else
          graphics.FillPolygon(facet.Colour, [a, b, c, d]);
      }
    }

    /// <summary>
    /// Holds one face's corners and colour, with Z as the largest corner Z, which serves as the
    /// painter sort key. The three-point constructor repeats C as D to form a triangle.
    /// </summary>
    private readonly struct Facet
    {
      public readonly Point3f A;
      public readonly Point3f B;
      public readonly Point3f C;
      public readonly Point3f D;
      public readonly float Z;
      public readonly Color Colour;

      public Facet(Point3f a, Point3f b, Point3f c, Color colour) :
        this(a, b, c, c, colour)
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
  }
}
