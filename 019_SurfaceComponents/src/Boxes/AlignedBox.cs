/*
 * Computes a box around a list of points, oriented to a chosen plane. The points are mapped from
 * that plane into world XY, where an axis-aligned bounding box is taken. The resulting extents are
 * then read as intervals along the plane's own axes when the Box is built.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Data;
using Rhino.Geometry;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using static Grasshopper2.Prose;
using Grasshopper2.Types;

using System;
using System.Collections.Generic;

namespace SurfaceComponents.Boxes;

[IoId("00000000-8142-4cc3-8e37-01dc35af64e8")]
[ObsoleteAttribute]
[Author("ObleDor")]
public sealed class AlignedBox : Component
{
    public AlignedBox()
        : base(new Nomen("Aligned Bounds", "Create the smallest box which contains a set of points.", "Surface", "Analysis", 0, Rank.Hidden))
    {
    }

    public AlignedBox(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddPlane("Plane", "Pl", "Alignment plane for bounding box.").Set(Plane.WorldXY);
        inputs.AddPoint("Points", "Pt", "Points to contain in the bounding box.", Access.Twig).Set(Point3d.Origin, new Point3d(1, 0, 0), new Point3d(0.5, 1, 1));
    }

    protected override void AddOutputs(OutputAdder outputs) =>
        outputs.AddBox("Box", "Bx", "Bounding box containing all points.");

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Plane plane);
        access.GetTwig(1, out Twig<Point3d> points);

        // Requires at least one point, with no practical upper limit.
        access.VerifyTwigItemCount(points, 1, int.MaxValue, "points");

        var xform = Transform.PlaneToPlane(plane, Plane.WorldXY);
        // Null points are skipped. Each remaining point is transformed into world coordinates
        // before it is measured.
        var bounds = new Rhino.Geometry.BoundingBox(points.NonNullItems, xform);

        // Box(plane, bounds) places the world-frame extents back onto the plane's axes.
        access.SetItem(0, new Box(plane, bounds));
    }
}
