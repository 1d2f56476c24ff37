/*
 * Hidden, obsolete bounding box component that only measures in world coordinates and has no plane
 * input. It gathers shapes from an item, a list or a tree into one flat list. It finds a type
 * assistant for each value and unions every bounding box it can get into one world-aligned box.
 * Unknown types produce errors and unmeasurable types produce warnings, but in both cases the loop
 * goes on with the remaining shapes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using static Grasshopper2.Prose;

namespace SurfaceComponents.Boxes;

[Obsolete]
[IoId("00000000-7c15-465d-8cce-7826db57dc07")]
[Author("ObleDor")]
public sealed class BoundingBoxObsolete : Component
{
    public BoundingBoxObsolete()
        : base(new Nomen("Bounding Box", "Create the world aligned bounding box, or boxes, for one or more shapes.", "Surface", "Analysis", 0, Rank.Hidden))
    {
    }

    public BoundingBoxObsolete(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Shapes", "Sh", "Shapes to contain in the bounding boxes.")
            .Set(new Circle(new Plane(Point3d.Origin, new Vector3d(-1.0, -1.0, 10.0)), 1.0),
            new Line(2.0, 2.0, 2.0, 3.0, 3.0, 3.0),
            new Sphere(new Point3d(3.0, -2.0, -1.0), 2.0));
        // Allows item, list and tree access, which decides how many shapes are merged into each
        // output box.
        inputs[0].AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
    }

    protected override void AddOutputs(OutputAdder outputs) => outputs.AddBox("Box", "Bx", "Bounding box, or boxes, for shapes.");

    protected override void Process(IDataAccess access)
    {
        var elements = new List<object>();
        // Flattens whatever access is in effect into one list. Null entries in lists and trees are
        // left out.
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

        // Starts as the Empty box. Every Union enlarges it, so the result encloses all measured
        // shapes.
        var bBox = Rhino.Geometry.BoundingBox.Empty;
        foreach (var element in elements)
        {
            // No assistant means the value's type is unknown. That shape gets an error and
            // contributes nothing, while later shapes are still measured.
            var ass = TypeAssistantServer.FindByValue(element);
            if (ass is null)
            {
                access.AddError("Unknown data type.", "'" + Naming.Format((element).GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower) + "' is an unknown type and cannot be measured.");
            }
            else
            {
                // Known types that cannot report a bounding box only warn, unlike unknown types,
                // which raise an error.
                if (!ass.ZupportsBoundingBox)
                {
                    access.AddWarning("Unmeasurable data type.", "'" + Naming.Format((element).GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower) + "' do not have bounding boxes associated with them.");
                }
                else
                {
                    bBox.Union(ass.BoundingBox(element));
                }
            }
        }
        // The box is output only when at least one shape was measured. Otherwise the box stays
        // Empty and invalid, and the output is left unset.
        if (bBox.IsValid) access.SetItem(0, new Box(bBox));
    }
}
