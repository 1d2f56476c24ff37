/*
 * Cuts a mesh with a single plane and outputs the section polylines as one list. The mesh input
 * has no default value, while the plane defaults to world XY. When the intersection returns null,
 * the output is left unset.
 */
using GrasshopperIO;

using Rhino.Geometry.Intersect;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace IntersectComponents.Physical;

[IoId("00000000-4bc5-44a0-b6d6-34d803fbd1f9")]
[Author("ObleDor")]
public sealed class MeshSection : Component
{
    public MeshSection() : base(new Nomen("Mesh Section", "Find the intersection polylines between a plane and a mesh.", "Intersect", "Intersection", 40, Rank.Normal)) { }
    public MeshSection(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddMesh("Mesh", "Ms", "Mesh for intersection.", Access.Item);
        inputs.AddPlane("Plane", "Pl", "Plane for intersection.", Access.Item).Set(Rhino.Geometry.Plane.WorldXY);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddPolyline("Polyline", "Pl", "Polylines at the intersection of the mesh and the section plane.");
    }
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Rhino.Geometry.Mesh mesh);
        access.GetItem(1, out Rhino.Geometry.Plane plane);

        // Only a null result skips the output; an empty array is still written, unlike in
        // MeshContours, which skips empty results too.
        var polylines = Rhino.Geometry.Intersect.Intersection.MeshPlane(mesh, plane);
        if (polylines is not null)
        {
            access.SetTwig(0, Garden.TwigFromList(polylines, metas: default, nulls: default));
        }
    }
}
