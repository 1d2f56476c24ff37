/*
 * Slices a mesh with a stack of parallel planes and outputs the section polylines, with an integer
 * layer index for each one. The planes are spaced evenly along the normal from a base point.
 * Process reads the inputs and checks the normal. It then asks SurfaceContours.ResolveSections for
 * the range of layer indices that covers the mesh's bounding box, and intersects one plane per
 * index in that range. The two output lists grow together, so the Nth layer value belongs to the
 * Nth polyline.
 */
using System.Collections.Generic;

using GrasshopperIO;

using Rhino.Geometry.Intersect;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace IntersectComponents.Physical;

[IoId("00000000-d7f0-4452-9984-449219b5f84c")]
[Author("ObleDor")]
public sealed class MeshContours : Component
{
    public MeshContours() : base(new Nomen("Mesh Contours", "Create a set of equally spaced mesh contours.", "Intersect", "Intersection", 50, Rank.Normal)) { }
    public MeshContours(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        var mesh = Rhino.Geometry.Mesh.CreateFromTorus(new(new(Rhino.Geometry.Point3d.Origin, new Rhino.Geometry.Vector3d(-1, 1, 1)), 5, 2), 30, 120);
        inputs.AddMesh("Mesh", "Ms", "Mesh to contour.", Access.Item).Set(mesh);

        inputs.AddPoint("Point", "Pt", "Contour base point.", Access.Item).Set(Rhino.Geometry.Point3d.Origin);
        inputs.AddVector("Normal", "Nr", "Contour slice normal direction.", Access.Item).Set(Rhino.Geometry.Vector3d.ZAxis);
        inputs.AddNumber("Spacing", "Sp", "Spacing between contour layers.", Access.Item).Set(1);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddPolyline("Contours", "Ct", "Contour polylines, sorted by layer.");
        outputs.AddInteger("Layer", "Ly", "Layer, i.e. contour section offset, given as an integer. Layer zero is the section through the base point.");
    }
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Rhino.Geometry.Mesh? mesh);
        access.GetItem(1, out Rhino.Geometry.Point3d point);
        access.GetItem(2, out Rhino.Geometry.Vector3d normal);
        access.GetItem(3, out double value);
        access.GetTolerance(out double tol);

        // Layers are offset by i * value * normal, so the gap between layers equals the spacing
        // input only when normal has unit length.
        access.VerifyUnitVector(ref normal, nameof(normal));

        // The loop below treats first and last as an inclusive range of layer indices. The mesh!
        // assumes that a mesh was supplied.
        var (first, last) = SurfaceContours.ResolveSections(mesh!.GetBoundingBox(true), point, normal, value);
        var outputContours = new List<Rhino.Geometry.Polyline>();
        var outputLayers = new List<int>();
        for (int i = first; i <= last; i++)
        {
            // Layer i lies at point + i * value * normal. For example, with base point at the
            // origin, spacing 1 and normal Z, layer -2 is the plane z = -2 and layer 0 passes
            // through the base point.
            var plane = new Rhino.Geometry.Plane(point + i * value * normal, normal);
            var contours = Rhino.Geometry.Intersect.Intersection.MeshPlane(mesh, plane);

            // A plane that misses the mesh gives a null or empty result and adds nothing, so the
            // Layer output can skip index values.
            if (!contours.IsNullOrEmpty())
            {
                outputContours.AddRange(contours);
                // Repeats layer i once for each polyline from this plane, which keeps the layer
                // list the same length as the contour list. For example, three polylines on layer
                // 4 add 4, 4, 4.
                outputLayers.AddRange(ArrayEx.Create(i, contours.Length));
            }
        }

        access.SetTwig(0, Garden.TwigFromList(outputContours, metas: default, nulls: default));
        access.SetTwig(1, Garden.TwigFromList(outputLayers, metas: default, nulls: default));
    }
}
