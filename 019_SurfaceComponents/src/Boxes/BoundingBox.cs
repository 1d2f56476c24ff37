/*
 * Computes one box around every shape in the input, aligned to a chosen plane. The shapes can be
 * of any type. Depending on the access in effect, the shapes are one item, one list or a whole
 * tree, and all of them are flattened into a single list. Each shape's type assistant measures it
 * in world coordinates after a plane-to-world transform. The union of those measurements is turned
 * into a box and mapped back onto the plane.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

using System.Collections.Generic;

namespace SurfaceComponents.Boxes;

[IoId("00000000-2327-4de6-a9a0-64ee73dcf7dc")]
[Author("ObleDor")]
public sealed class BoundingBox : Component
{
    public BoundingBox()
        : base(new Nomen("Bounding Box", "Create the bounding boxes of either individual shapes, or collections of shapes.", "Surface", "Analysis", 0, Rank.Important))
    {
    }

    public BoundingBox(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Shapes", "Sh", "Shapes to contain in the bounding boxes.")
            .Set(new Circle(new Plane(Point3d.Origin, new Vector3d(-1.0, -1.0, 10.0)), 1.0),
            new Line(2.0, 2.0, 2.0, 3.0, 3.0, 3.0),
            new Sphere(new Point3d(3.0, -2.0, -1.0), 2.0));
        inputs.AddPlane("Plane", "Pl", "Bounding box aligment plane.").Set(Plane.WorldXY);
        // Lets the shapes input run per item, per list or per tree. Process switches on the access
        // actually in effect to collect the shapes.
        inputs[0].AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
    }

    protected override void AddOutputs(OutputAdder outputs) =>
        outputs.AddBox("Box", "Bx", "Bounding box, or boxes, for shapes.");

    protected override void Process(IDataAccess access)
    {
        var elements = new List<object>();
        switch (access.AccessIn(0))
        {
            case Grasshopper2.Parameters.Access.Item:
                access.GetItem(0, out object ielement);
                elements.Add(ielement);
                break;
            case Grasshopper2.Parameters.Access.Twig:
                access.GetITwig(0, out ITwig ilist);
                elements.AddRange(ilist.NonNullItems);
                break;
            case Grasshopper2.Parameters.Access.Tree:
                access.GetITree(0, out ITree itree);
                elements.AddRange(itree.NonNullItems);
                break;
        }

        access.GetItem(1, out Plane plane);
        // Maps the chosen plane onto world XY, so the box computed there is axis-aligned relative
        // to that plane.
        var xform = Transform.PlaneToPlane(plane, Plane.WorldXY);

        // Starts Empty, which is invalid. Each Union grows it to enclose another measured shape.
        var totalBBox = Rhino.Geometry.BoundingBox.Empty;
        ITypeAssistant ass = default;
        foreach (var element in elements)
        {
            // Looks up the type assistant for this element. The variable is reused for each
            // element in turn.
            access.VerifyAssistant(element, out ass);

            // A type without transformed-box support adds a warning and is skipped. The other
            // shapes still contribute to the box.
            if (!ass.ZupportsTransformBox)
                access.AddWarning("Unmeasurable data type.", "'" +
                    Naming.Format(element.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower) + "' do not have bounding boxes associated with them.");

            else totalBBox.Union(ass.TransformBox(element, xform));
        }
        // If no shape contributed, the box is still Empty and no output is set.
        if (!totalBBox.IsValid) return;

        var bbox = new Box(totalBBox);
        // Maps the world-frame box back with the inverse plane transform, so its faces line up
        // with the chosen plane.
        bbox.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
        access.SetItem(0, bbox);
    }
}
