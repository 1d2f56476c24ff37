/*
 * Grasshopper component that snaps two points onto a sphere and outputs the great-circle arc
 * between them along the shorter way round. The arc's middle point is the sum of the two
 * centre-to-point vectors, unitized and scaled to the radius.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Arcs;

[IoId("00000000-e804-4be9-a8ac-6c582d2e1063")]
[Author("ObleDor")]
public sealed class ArcGreatCircle : Component
{
    public ArcGreatCircle()
        : base(new Nomen("Arc Along Sphere", "Create an arc out of a great circle trajectory on a sphere.", "Curve", "Conic", 30, Rank.Normal))
    {
    }

    public ArcGreatCircle(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddSphere("Sphere", "Sp", "Underlying sphere.").Set(new Sphere(Plane.WorldXY, 1.0));
        inputs.AddPoint("Start Point", "Pa", "Start point of the great circle trajectory.").Set(new Point3d(1.0, 0.0, 0.0));
        inputs.AddPoint("End Point", "Pb", "End point of the great circle trajectory.").Set(new Point3d(-1.0, 1.0, 1.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddArc("Trajectory Arc", "Ta", "Shortest arc connecting both points along the sphere.");
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Sphere sphere);
        access.GetItem(1, out Point3d from);
        access.GetItem(2, out Point3d to);

        // Snapping both inputs onto the surface puts all three arc points on the sphere even when
        // the given points lie off it.
        from = sphere.ClosestPoint(from);
        to = sphere.ClosestPoint(to);
        access.VerifyNonCoincident(from, to, "start point", "end point");

        Vector3d originToFrom = from - sphere.Center;
        Vector3d originToTo = to - sphere.Center;
        // The sum bisects the angle between the two radii, so it points at the middle of the
        // shorter great-circle arc.
        Vector3d through = originToFrom + originToTo;
        // Antipodal points give antiparallel radii and a zero sum, so any perpendicular to the
        // start radius picks one of the many great circles through them.
        if (originToFrom.IsParallelTo(originToTo, 1e-32) != 0)
        {
            through = (from - sphere.Center).CreatePerpendicular();
        }

        through.Unitize();
        through *= sphere.Radius;

        Arc arc = new(from, sphere.Center + through, to);
        access.SetItem(0, arc);
    }
}
