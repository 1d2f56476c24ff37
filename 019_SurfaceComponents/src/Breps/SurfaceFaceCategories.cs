/*
 * Lists the faces of a surface-like input and labels each one as Naked or Interior. SurfaceBroker
 * converts the input into a plain surface, a brep or a SubD, and one switch handles each kind. A
 * face counts as Naked when any of its edges borders only that face, which means it touches an
 * open boundary. The two output lists are parallel, so the category at position i belongs to the
 * face index at position i.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;
using Grasshopper2.Types;

using System;
using System.Collections.Generic;

namespace SurfaceComponents.Breps;

[IoId("00000000-8b6b-4a76-92e9-9b5774cd7e7b")]
[Author("ObleDor")]
public sealed class SurfaceFaceCategories : Component
{
    public SurfaceFaceCategories()
        : base(new Nomen("Surface Face Categories", "List and categorise all faces of a surface.", "Surface",
            "Topology", 1))
    {
    }

    public SurfaceFaceCategories(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // The default shape is an L-shaped closed polyline. It is extruded by 2 with no caps, so
        // every side face keeps a boundary edge on top and bottom and reports as Naked.
        var loop = new PolylineCurve(new[]
        {
            Point3d.Origin, new(5, 0, 0), new(5, 2, 0), new(2, 2, 0), new(2, 4, 0), new(0, 4, 0),
            Point3d.Origin
        });
        var viewportSurface = Extrusion.Create(loop, 2, false);
        inputs.AddSurface("Surface", "Sf", "Surface to analyse.").Set(viewportSurface.ToBrep());
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInteger("Indices", "Ix", "Indices of all faces.", Access.Twig);
        // Adds FaceCategory entries as presets on the integer categories output.
        outputs.AddInteger("Categories", "Ct", "Topological category of each face.", Access.Twig).Presets.AddEnum<
            FaceCategory>();
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out object surface);
        var indices = new List<int>();
        var categories = new List<int>();

        var codice = Grasshopper2.Parameters.Standard.SurfaceBroker.CastOrConvert(surface, out var genericSurface, out var brep, out var subd);
        switch (codice)
        {
            case SurfaceLikeType.Surf:
                indices.Add(0);
                // A single surface counts as one face with index 0. A closed surface is Interior,
                // and any other surface is Naked.
                if (genericSurface.IsSolid) categories.Add((int) FaceCategory.Interior);
                else categories.Add((int) FaceCategory.Naked);
                break;
            case SurfaceLikeType.Brep:
                foreach (var face in brep.Faces)
                {
                    // Invalid faces are skipped in both lists. The output indices are the actual
                    // FaceIndex values, so they can have gaps.
                    if (!face.IsValid) continue;
                    indices.Add(face.FaceIndex);
                    var border = false;
                    // An edge with exactly one adjacent face is an open boundary. Edges shared by
                    // two or more faces, including non-manifold ones, do not make the face Naked.
                    foreach (var edge in face.AdjacentEdges()) 
                        if (brep.Edges[edge].AdjacentFaces().Length == 1)
                        { 
                            border = true; 
                            break; 
                        }
                    categories.Add(border ? (int) FaceCategory.Naked : (int) FaceCategory.Interior);
                }
                break;
            case SurfaceLikeType.SubD:
                foreach (var face in subd.Faces)
                {
                    // Damaged SubD faces are skipped. The output index is the face Id, not its
                    // position in the face list.
                    if (face.IsDamaged) continue;
                    indices.Add((int)face.Id);
                    var border = false;
                    for (var i = 0; i < face.EdgeCount; i++)
                        if (face.EdgeAt(i).FaceCount == 1)
                        {
                            border = true;
                            break;
                        }
                    categories.Add(border ? (int) FaceCategory.Naked : (int) FaceCategory.Interior);
                }
                break;
            case SurfaceLikeType.None:
                // An unsupported input adds an error and returns before either output is set.
                access.AddError("Invalid Type", "This surface type is not supported.");
                return;
        }

        access.SetTwig(0, Garden.TwigFromList(indices));
        access.SetTwig(1, Garden.TwigFromList(categories));
    }
}
