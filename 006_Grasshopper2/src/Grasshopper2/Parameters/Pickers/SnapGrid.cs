/*
 * Snap grids map a 3D point either onto the grid's surface or onto its nearest vertex, and can
 * draw themselves in a viewport. Planar grids do the vertex snap in the plane's own (x, y)
 * coordinates: they convert the point, let the subclass round the coordinates, then map the result
 * back to 3D. The orthogonal grid rounds each coordinate to a multiple of its cell width and
 * height. Its Pick method builds such a grid interactively from three clicks (origin, x unit, y
 * unit), drawing a live preview of the grid at each step.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Drawing;

namespace Grasshopper2.Parameters.Pickers;

public abstract class SnapGrid
{
    public abstract Point3d ProjectToSpace(Point3d point);
    public abstract Point3d ProjectToVertex(Point3d point);

    public abstract void Draw(
        RhinoViewport viewport,
        DisplayPipeline display,
        Color colour,
        int thickness);
}

public abstract class SnapGridPlanar : SnapGrid
{
    public Plane Plane { get; }

    protected abstract Point2d ProjectToVertex(double x, double y);

    protected SnapGridPlanar(Plane plane)
    {
        Plane = plane;
    }

    public override Point3d ProjectToSpace(Point3d point)
    {
        return Plane.ClosestPoint(point);
    }

    public override Point3d ProjectToVertex(Point3d point)
    {
        Plane.ClosestParameter(point, out double x, out double y);
        Point2d p = ProjectToVertex(x, y);
        return Plane.PointAt(p.X, p.Y);
    }
}

public sealed class SnapGridOrthogonal : SnapGridPlanar
{
    public static SnapGridOrthogonal? Pick(IEnumerable<Point3d>? points = null)
    {
        var gp = new GetPoint();
        gp.SetCommandPrompt("Orthogonal grid origin");
        // This handler is never removed, so the candidate points stay drawn through all three
        // prompts.
        gp.DynamicDraw += (_, e) =>
        {
            if (points is not null)
            {
                foreach (Point3d point in points)
                {
                    e.Display.DrawPoint(point);
                }
            }
        };
        if (points is not null)
        {
            gp.AddSnapPoints(points.ToArray());
        }

        if (gp.Get() != GetResult.Point)
            return null;

        Vector3d xaxis = Vector3d.Unset;
        Point3d origin = gp.Point();
        Vector3d yaxis = Vector3d.Unset;
        var square = new OptionToggle(true, "No", "Yes");

        gp.SetCommandPrompt("Orthogonal grid x unit");
        gp.SetBasePoint(origin, true);
        gp.DrawLineFromPoint(origin, true);
        // Until the x unit is picked, the preview assumes square cells of side |xaxis|, with a y
        // axis derived from the world Y axis made perpendicular to xaxis.
        EventHandler<GetPointDrawEventArgs> drawXUnit = (_, e) =>
        {
            xaxis = e.CurrentPoint - origin;

            Vector3d yaxis = Vector3d.YAxis;
            yaxis.PerpendicularTo(xaxis);

            var grid = new SnapGridOrthogonal(
                new Plane(origin, xaxis, yaxis),
                xaxis.Length,
                xaxis.Length);

            grid.Draw(e.Viewport, e.Display, StandardPickers.Feedback, 1);
        };
        gp.DynamicDraw += drawXUnit;

        if (gp.Get() != GetResult.Point)
            return null;

        // The preview handler also writes xaxis, so it is recomputed here from the point actually
        // accepted.
        xaxis = gp.Point() - origin;

        // A zero x unit cannot define a plane or a cell size, so picking the origin again cancels
        // the grid.
        if (xaxis.IsZero)
            return null;

        gp.SetCommandPrompt("Orthogonal grid y unit");
        gp.DynamicDraw -= drawXUnit;
        gp.DynamicDraw += (_, e) =>
        {
            yaxis = e.CurrentPoint - origin;
            var grid = new SnapGridOrthogonal(
                new Plane(origin, xaxis, yaxis), xaxis.Length,
                square.CurrentValue ? xaxis.Length : yaxis.Length);
            grid.Draw(e.Viewport, e.Display, StandardPickers.Feedback, 1);
        };
        // This is the plane through the origin whose normal is xaxis, so the y point is kept
        // perpendicular to the x axis.
        gp.Constrain(new Plane(origin, xaxis), false);
        gp.AddOptionToggle("Square", ref square);

        GetResult result;
        // Toggling Square returns an option result, so the prompt repeats; the toggle only changes
        // the preview and the final cell height.
        do
        {
            result = gp.Get();
        } while (result == GetResult.Option);

        if (result == GetResult.Point)
        {
            yaxis = gp.Point() - origin;
            // With Square on, the y point still sets the plane's y direction, but the cell height
            // becomes the x length.
            return new SnapGridOrthogonal(
                new Plane(origin, xaxis, yaxis),
                xaxis.Length,
                square.CurrentValue ? xaxis.Length : yaxis.Length);
        }

        return null;
    }

    public SnapGridOrthogonal(Plane plane, double width, double height)
        : base(plane)
    {
        Width = width;
        Height = height;
    }

    public double Width { get; }
    public double Height { get; }

    /// <summary>
    /// Example: Width 2 and Height 0.5 with plane coordinates (3.2, 0.7) give 3.2/2 = 1.6, which
    /// rounds to 2, so x = 4; and 0.7/0.5 = 1.4, which rounds to 1, so y = 0.5.
    /// </summary>
    protected override Point2d ProjectToVertex(double x, double y)
    {
        // A near-zero cell size would mean dividing by almost zero, so that coordinate is left
        // unrounded.
        const double tolerance = 1e-12;

        if (Math.Abs(Width) > tolerance)
        {
            x = Width * Math.Round(x / Width);
        }

        if (Math.Abs(Height) > tolerance)
        {
            y = Height * Math.Round(y / Height);
        }

        return new Point2d(x, y);
    }

    public override void Draw(RhinoViewport viewport, DisplayPipeline display, Color colour, int thickness)
    {
        // The grid is centred where the camera's view line meets the plane; nothing is drawn when
        // the two don't intersect.
        var ray = new Line(viewport.CameraLocation, viewport.CameraDirection);
        if (!Intersection.LinePlane(ray, Plane, out double t)) return;
        Point3d origin = ray.PointAt(t);

        // Snapping the centre to a vertex puts every drawn cross exactly on a grid vertex.
        origin = ProjectToVertex(origin);
        Plane.ClosestParameter(origin, out double u, out double v);

        const int range = 30;

        for (int i = -range; i <= range; i++)
        {
            for (int j = -range; j <= range; j++)
            {
                // This draws 61 by 61 crosses whose size fades linearly with distance from the
                // centre. At i = 15, j = 0, d = 0.5 and the half-size is 0.125·min(Width, Height).
                // Positions with d below 0.01, which includes radius 30 and beyond, are skipped,
                // leaving a fading disc.
                double d = 1.0 - Math.Sqrt(i * i + j * j) / range;
                if (d < 0.01) continue;

                double uu = u + i * Width;
                double vv = v + j * Height;

                Point3d point = Plane.PointAt(uu, vv);
                double size = d * 0.25 * Math.Min(Width, Height);

                display.DrawLine(point - size * Plane.XAxis, point + size * Plane.XAxis, colour, thickness);
                display.DrawLine(point - size * Plane.YAxis, point + size * Plane.YAxis, colour, thickness);
            }
        }
    }
}
