/*
 * Shoots a ray from the start of a line along its direction and reports the first point where it
 * hits the mesh, along with the ray parameter of that hit. Only the line's start point and
 * direction are used, so the ray continues past the line's end. When nothing is hit, both outputs
 * stay unset.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Rhino.Geometry.Intersect;

using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

namespace IntersectComponents.Physical;

[IoId("00000000-e2a3-4c51-bb9f-deff5a9c76c2")]
[Author("ObleDor")]
public sealed class MeshRayIntersection : Component, IPinCushion
{
    public MeshRayIntersection() : base(new Nomen("Mesh-Ray", "Find the first intersection point of a semi-finite ray hitting a mesh.", "Intersect", "Intersection", 10, Rank.Normal)) { }
    public MeshRayIntersection(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        var mesh = Rhino.Geometry.Mesh.CreateFromPlane(Rhino.Geometry.Plane.WorldXY, new(-5, 5), new(-5, 5), 5, 5);
        inputs.AddMesh("Mesh", "Ms", "Mesh to intersect.", Access.Item).Set(mesh);

        // The default ray starts at (-1,-1,3) and points along (1,1,-2) toward the default mesh at
        // z = 0.
        var line = new Rhino.Geometry.Line(-1, -1, 3, 0, 0, 1);
        inputs.AddLine("Ray", "Ry", "Ray to shoot at mesh.", Access.Item).Set(line);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddPoint("Point", "Pt", "Intersection point.", Access.Item);
        outputs.AddNumber("Parameter", "Rt", "Parameter on the ray at the intersection.", Access.Item);
    }
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
        get
        {
            yield return AbsoluteTolerancePin.Id;
        }
    }
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Rhino.Geometry.Mesh mesh);
        access.GetItem(1, out Rhino.Geometry.Line ray);
        access.GetTolerance(out double tol);

        access.RectifyNonNegative(ref tol, "tolerance");
        // The parameter is measured in multiples of the unnormalized direction, which matches
        // Line.PointAt. For the defaults, 3 - 2t = 0 gives t = 1.5 and the point (0.5,0.5,0).
        double mr = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, new Rhino.Geometry.Ray3d(ray.From, ray.Direction));

        // A negative parameter means the ray missed the mesh.
        if (mr >= 0)
        {
            access.SetItem(0, ray.PointAt(mr));
            access.SetItem(1, mr);
        }
    }
}
