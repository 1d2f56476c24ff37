/*
 * Builds a box anchored at a plane's origin, with signed width, depth and height along that
 * plane's X, Y and Z axes. Each size comes from a field sampled at the plane origin, so a field
 * that varies in space gives the value found at the corner.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Boxes;

[IoId("00000000-5752-461e-9571-b7a0d119d7dd")]
[Author("ObleDor")]
public sealed class BoxFromCorner : Component
{
    public BoxFromCorner()
        : base(new Nomen("Box From Corner", "Create a box from a corner point and width, depth and height values.",
            "Surface", "Primitive", 10))
    {
    }

    public BoxFromCorner(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddPlane("Corner Plane", "Pl", "Corner point and orientation of box.").Set(Plane.WorldXY);
        inputs.AddField("Width", "W", "Signed width of box along corner plane x-axis.", new UiNumber(2, 1, -100, 100));
        inputs.AddField("Depth", "D", "Signed depth of box along corner plane y-axis.", new UiNumber(2, 1, -100, 100));
        inputs.AddField("Height", "H", "Signed height of box along corner plane z-axis.", new UiNumber(2, 1, -100, 100));
    }

    protected override void AddOutputs(OutputAdder outputs) =>
        outputs.AddBox("Box", "Bx", "Box based on corner and dimensions.");

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Rhino.Geometry.Plane pl);
        access.GetItem(1, out Grasshopper2.Types.Fields.Field width);
        access.GetItem(2, out Grasshopper2.Types.Fields.Field depth);
        access.GetItem(3, out Grasshopper2.Types.Fields.Field height);

        // Each interval runs from 0 to the signed size. For example, a width of -2 gives [0,-2],
        // so the box extends along the plane's negative X axis from the corner.
        var box = new Rhino.Geometry.Box(
            pl,
            new Rhino.Geometry.Interval(0, width.ScalarAt(pl.Origin)),
            new Rhino.Geometry.Interval(0, depth.ScalarAt(pl.Origin)),
            new Rhino.Geometry.Interval(0, height.ScalarAt(pl.Origin)));

        // Intervals with a negative size run backwards, so the box passes through MakeIncreasing
        // before output.
        access.SetItem(0, box.MakeIncreasing());
    }
}
