/*
 * Intersects two meshes within an absolute tolerance. It outputs the number of intersection
 * polylines, the polylines themselves, and the overlapping regions split into separate meshes.
 * Process clamps the tolerance and passes both meshes in one array to Rhino's MeshMesh
 * intersection, together with the solution's cancellation token. Count is set on every run that
 * reaches the output step, to zero when nothing is found. Polylines and Overlaps are left unset
 * when they have nothing to report.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Rhino.Geometry.Intersect;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace IntersectComponents.Physical;

[IoId("00000000-c617-4be6-bc1e-5e9a0c910cfa")]
[Author("ObleDor")]
public sealed class MeshMeshIntersection : Component, IPinCushion
{
    public MeshMeshIntersection() : base(new Nomen("Mesh-Mesh", "Find the intersection polylines between two meshes.", "Intersect", "Intersection", 10, Rank.Normal)) { }
    public MeshMeshIntersection(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        var meshA = Rhino.Geometry.Mesh.CreateFromPlane(Rhino.Geometry.Plane.WorldXY, new(-5, 5), new(-5, 5), 5, 5);
        inputs.AddMesh("Mesh A", "Ma", "First mesh for intersection.", Access.Item).Set(meshA);

        var meshB = Rhino.Geometry.Mesh.CreateFromTorus(new(new(Rhino.Geometry.Point3d.Origin, new Rhino.Geometry.Vector3d(1, 2, 3)), 3, 1), 20, 60);
        inputs.AddMesh("Mesh B", "Mb", "Second mesh for intersection.", Access.Item).Set(meshB);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInteger("Count", "Nx", "Number of intersections found, not including overlaps.", Access.Item);
        outputs.AddPolyline("Polylines", "Pl", "All intersection polylines.");
        outputs.AddMesh("Overlaps", "Ov", "Overlapping regions.");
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
        access.GetItem(0, out Rhino.Geometry.Mesh meshA);
        access.GetItem(1, out Rhino.Geometry.Mesh meshB);
        access.GetTolerance(out double tol);

        // The tolerance is made non-negative before MeshMesh uses it.
        access.RectifyNonNegative(ref tol, "tolerance");
        // The first true asks for overlap polylines, which are discarded with out _. The second
        // true asks for an overlap mesh. No text log or progress reporter is given, and the token
        // lets a cancelled solution stop the intersection.
        Rhino.Geometry.Intersect.Intersection.MeshMesh(new[] { meshA, meshB }, tol,
            out var intersections,
            true,
            out _,
            true,
            out var overlaps,
            null,
            access.Solution.Token,
            null);

        // A null or empty result reports zero and leaves the Polylines output unset.
        if (intersections.IsNullOrEmpty())
        {
            access.SetItem(0, 0);
        }
        else
        {
            access.SetItem(0, intersections.Length);
            access.SetTwig(1, Garden.TwigFromList(intersections, metas: default, nulls: default));
        }

        if (overlaps is not null && overlaps.Vertices.Count > 0)
        {
            // Overlaps come back as a single mesh; splitting gives one mesh per unconnected
            // region.
            var split = overlaps.SplitDisjointPieces();
            access.SetTwig(2, Garden.TwigFromList(split, metas: default, nulls: default));
        }
    }
}
