using Rhino;
using Grasshopper2.Components;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.UI;

namespace CurveComponents.Lines;

/// <summary>
/// C# Component that returns the lines which form the visual bounds of a rectangle.
/// </summary>
[IoId("00000000-2d0a-4a83-a54a-5cfa61d68762")]
[Author("ObleDor")]
public sealed class RectangleBoundingLines : Component
{
    /// <summary>
    /// Create a new instance of the component.
    /// </summary>
    public RectangleBoundingLines()
      : base(new Nomen("Rectangle Bounding Lines", "Create the lines which encapsulate the visual bounds of a rectangle.", "Curve", "Line", 2, Rank.Normal))
    {
    }

    /// <summary>
    /// Used only for deserialization. Do not use.
    /// </summary>
    public RectangleBoundingLines(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddPoint("Point", "Pt", "Start point for bounding lines.", Access.Item).Set(new Point3d(-2, -2, 0));
        inputs.AddRectangle("Rectangle", "Rc", "Rectangle for bounding lines.", Access.Item).Set(new Rectangle3d(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1)));
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddLine("First Bound", "Ta", "First bounding line.", Access.Item);
        outputs.AddLine("Second Bound", "Tb", "Second bounding line.", Access.Item);
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Point3d point);
        access.GetItem(1, out Rectangle3d rec);

        if (SolveBounds(point, rec, out var lin0, out var lin1, out var failure))
        {
            access.SetItem(0, lin0);
            access.SetItem(1, lin1);
        }
        else
        {
            access.AddError("Invalid Values", failure);
            return;
        }
    }

    /// <summary>
    /// Get the bounding lines from a point perspective.
    /// </summary>
    /// <param name="point">Location to bound on rectangle.</param>
    /// <param name="rec">Rectangle to bound.</param>
    /// <param name="lin0">First bounding line.</param>
    /// <param name="lin1">Second bounding line.</param>
    /// <param name="failure">Error message where the calculation bailed.</param>
    /// <returns>True on success, false on error.</returns>
    public static bool SolveBounds(Point3d point, Rectangle3d rec, out Line lin0, out Line lin1, out string failure)
    {
        lin0 = Line.Unset;
        lin1 = Line.Unset;
        failure = null;

        // Increasing intervals make Min and Max line up with the corner order the regions rely on.
        rec.MakeIncreasing();

        // The point is projected into the rectangle's plane, so its height above the plane does
        // not affect the region.
        if (!rec.Plane.ClosestParameter(point, out double u, out double v))
        {
            failure = "Point could not be projected onto rectangle plane.";
            return false;
        }

        // Region: 0 in, -1 min, +1 max.
        int xReg = Region(u, rec.X);
        int yReg = Region(v, rec.Y);
        if (xReg == -1)
        {
            if (yReg == -1)
            {
                // In a corner cell the two visible extremes are the corners adjacent to the
                // nearest one, for example below-left uses corners 1 and 3.
                lin0 = new Line(point, rec.Corner(1));
                lin1 = new Line(point, rec.Corner(3));
                return true;
            }
            if (yReg == 1)
            {
                lin0 = new Line(point, rec.Corner(0));
                lin1 = new Line(point, rec.Corner(2));
                return true;
            }
            // Beside an edge, the bounding lines go to the two corners of the far ends of that
            // edge.
            lin0 = new Line(point, rec.Corner(0));
            lin1 = new Line(point, rec.Corner(3));
            return true;
        }
        else if (xReg == 1)
        {
            if (yReg == -1)
            {
                lin0 = new Line(point, rec.Corner(2));
                lin1 = new Line(point, rec.Corner(0));
                return true;
            }
            if (yReg == 1)
            {
                lin0 = new Line(point, rec.Corner(3));
                lin1 = new Line(point, rec.Corner(1));
                return true;
            }
            lin0 = new Line(point, rec.Corner(2));
            lin1 = new Line(point, rec.Corner(1));
            return true;
        }

        if (yReg == -1)
        {
            lin0 = new Line(point, rec.Corner(1));
            lin1 = new Line(point, rec.Corner(0));
            return true;
        }
        if (yReg == 1)
        {
            lin0 = new Line(point, rec.Corner(3));
            lin1 = new Line(point, rec.Corner(2));
            return true;
        }

        failure = "Point must be outside of the rectangle for bounding lines to be meaningful.";
        return false;
    }

    /// <summary>
    /// Determine what an input parameter is coincident to in terms of an interval definition.
    /// </summary>
    /// <param name="parameter">The parameter to test.</param>
    /// <param name="interval">The interval to test against.</param>
    /// <returns>
    /// <list type="bullet">
    /// <item><description>-1: Minimum.</description></item>
    /// <item><description>0: Inside.</description></item>
    /// <item><description>1: Maximum.</description></item>
    /// </list>
    /// </returns>
    private static int Region(double parameter, Interval interval)
    {
        // Strict comparisons put a parameter exactly on the boundary into the inside region, so a
        // point aligned with an edge is treated as beside it, not in a corner.
        if (parameter < interval.Min) return -1;
        if (parameter > interval.Max) return 1;
        return 0;
    }
}
