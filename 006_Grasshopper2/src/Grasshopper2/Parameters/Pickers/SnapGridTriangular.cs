using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Grasshopper2.Parameters.Pickers
{
  /// <summary>
  /// Represents a standard triangular grid.
  /// </summary>
  public sealed class SnapGridTriangular : SnapGrid
  {
    /// <summary>
    /// Public pick command to create a <see cref="SnapGridTriangular"/> instance.
    /// </summary>
    /// <returns>Snap grid with triangular primitives, or <see langword="null"/> on
    /// failure or cancellation.</returns>
    public static SnapGridTriangular Pick(IEnumerable<Point3d> points = null)
    {
      var gp = new GetPoint();
      gp.SetCommandPrompt("Triangular grid origin");
      gp.DynamicDraw += (sender, e) =>
      {
        if (points != null)
        {
          foreach (var p in points)
            e.Display.DrawPoint(p);
        }
      };
      if (points != null)
        gp.AddSnapPoints(points.ToArray());
      
      if (gp.Get() != GetResult.Point)
        return null;

      var toggle = new OptionToggle(true, "No", "Yes");

      var origin = gp.Point();
      var xaxis  = Vector3d.Unset;
      var yaxis  = Vector3d.Unset;
      gp.SetCommandPrompt("Triangular grid x unit");
      gp.SetBasePoint(origin, true);
      gp.DrawLineFromPoint(origin, true);

      EventHandler<GetPointDrawEventArgs> xaxisDraw = (sender, e) =>
      {
        xaxis = e.CurrentPoint - origin;
        var vector = xaxis;
        // Turning the x unit by 60° about the construction plane normal gives an equilateral y
        // unit, so a preview can be drawn before the y unit is picked.
        vector.Rotate(Math.PI / 3.0, e.Viewport.ConstructionPlane().ZAxis);
        var grid = new SnapGridTriangular(origin, xaxis, vector);
        grid.Draw(e.Viewport, e.Display, Pickers.StandardPickers.Feedback, 1);
      };
      gp.DynamicDraw += xaxisDraw;

      if (gp.Get() != GetResult.Point)
        return null;

      xaxis = gp.Point() - origin;

      // A zero x unit cannot span a plane or a basis, so the pick stops here.
      if (xaxis.IsZero)
        return null;

      gp.SetCommandPrompt("Triangular grid y unit");
      gp.AddOptionToggle("Equilateral", ref toggle);
      // The x-unit preview handler would keep overwriting xaxis while the y unit is picked, so it
      // is removed first.
      gp.DynamicDraw -= xaxisDraw;
      gp.DynamicDraw += (sender, e) =>
      {
        yaxis = e.CurrentPoint - origin;
        var grid = new SnapGridTriangular(origin, xaxis, yaxis);
        grid.Draw(e.Viewport, e.Display, Pickers.StandardPickers.Feedback, 1);
      };

      GetResult result;
      do
      {
        if (toggle.CurrentValue)
        {
          // The equilateral third vertex lies on the circle through the midpoint of the x unit,
          // normal to it, with radius √3/2 times its length. For an x unit of length 2 the radius
          // is about 1.732.
          var plane  = new Plane(origin + 0.5 * xaxis, xaxis);
          var length = xaxis.Length * Math.Sqrt(3) * 0.5;
          var circle = new Circle(plane, length);
          gp.Constrain(circle);
        }
        else
          gp.ClearConstraints();
      } while ((result = gp.Get()) == GetResult.Option);

      if (result == GetResult.Point)
      {
        yaxis = gp.Point() - origin;
        return new SnapGridTriangular(origin, xaxis, yaxis);
      }

      return null;
    }

    /// <summary>
    /// Constructs a new instance. Coincident axes, zero vectors, and unset values
    /// for the input vectors are not supported.
    /// </summary>
    /// <param name="origin">Grid origin.</param>
    /// <param name="a">Grid x-axis.</param>
    /// <param name="b">Grid y-axis.</param>
    public SnapGridTriangular(Point3d origin, Vector3d a, Vector3d b)
    {
      A      = a;
      B      = b;
      Origin = origin;
      Plane  = new Plane(origin, a, b);
      // The third basis vector is A×B, so the transform can only be inverted when A and B are
      // non-zero and not parallel. Otherwise projecting to a vertex has no meaningful result.
      X = Transform.ChangeBasis(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, a, b, Vector3d.CrossProduct(a, b));
    }

    /// <summary>
    /// Grid origin.
    /// </summary>
    public Point3d Origin
    {
      get;
    }

    /// <summary>
    /// First grid axis.
    /// </summary>
    public Vector3d A
    {
      get;
    }

    /// <summary>
    /// Second grid axis.
    /// </summary>
    public Vector3d B
    {
      get;
    }

    /// <summary>
    /// Underlying grid plane.
    /// </summary>
    public Plane Plane
    {
      get;
    }
    
    /// <summary>
    /// Conversion matrix to UV.
    /// </summary>
    public Transform X
    {
      get;
    }

    /// <summary>
    /// Projects a point back onto the plane.
    /// </summary>
    /// <param name="point">Point that may not be on the plane.</param>
    /// <returns>Point on the plane.</returns>
    public override Point3d ProjectToSpace(Point3d point)
    {
      return Plane.ClosestPoint(point);
    }

    /// <summary>
    /// Projects 3D point onto grid, rounding to the nearest point.
    /// </summary>
    /// <param name="point">Any 3D point.</param>
    /// <returns>Point projected onto the grid.</returns>
    public override Point3d ProjectToVertex(Point3d point)
    {
      point.X = point.X - Origin.X;
      point.Y = point.Y - Origin.Y;
      point.Z = point.Z - Origin.Z;
      // Subtracting the origin first makes the basis change act on an offset, so the result is
      // lattice coordinates: point.X counts A steps and point.Y counts B steps.
      point.Transform(X);

      // Rounding each coordinate on its own picks the nearest vertex in the skewed basis, which
      // need not be the nearest vertex in distance. A point at 1.4A + 2.6B snaps to 1A + 3B.
      return Origin + Math.Round(point.X) * A + Math.Round(point.Y) * B;
    }

    /// <summary>
    /// Draws a partial grid, ensuring good performance.
    /// </summary>
    /// <param name="viewport">Current viewport context.</param>
    /// <param name="display">Current display pipeline being drawn to.</param>
    /// <param name="colour">Feedback colour.</param>
    /// <param name="thickness">Line thickness.</param>
    public override void Draw(RhinoViewport viewport, DisplayPipeline display, Color colour, int thickness)
    {
      var ray = new Line(viewport.CameraLocation, viewport.CameraDirection);
      if (Rhino.Geometry.Intersect.Intersection.LinePlane(ray, this.Plane, out double t))
      {
        var point = ray.PointAt(t);
        // The preview is centred on the vertex nearest the view centre, so it moves in whole
        // lattice steps as the camera pans.
        point     = this.ProjectToVertex(point);
        this.Plane.ClosestParameter(point, out var s, out var time);

        var a = A;
        var b = B;
        var m = B - A;
        a.Unitize();
        b.Unitize();
        m.Unitize();
        
        for (int i = -30; i <= 30; i++)
        {
          for (int j = -30; j <= 30; j++)
          {
            // Alpha falls off with the distance from the centre in index units. Marks with a
            // radius of 30 or more are skipped, which keeps the preview to about 2800 marks.
            var alpha = 1.0 - Math.Sqrt(i * i + j * j) / 30.0;
            if (alpha < 0.01)
              continue;
            
            var p = Plane.PointAt(s, time);
            p += i * A;
            p += j * B;

            // Each mark is a star of three segments along A, B and B−A, sized from the shorter
            // axis and shrinking as it fades.
            var width = alpha * 0.25 * Math.Min(A.Length, B.Length);
            display.DrawLine(p - width * a, p + width * a, colour, thickness);
            display.DrawLine(p - width * b, p + width * b, colour, thickness);
            display.DrawLine(p - width * m, p + width * m, colour, thickness);
          }
        }
      }
    }
  }
}
