/*
 * Converts the input to a Brep and outputs three parallel results: a copy of each face as its own
 * Brep, a copy of each edge curve, and a text descriptor for each edge. The face and edge outputs
 * follow the order of brep.Faces and brep.Edges. Because of that, the face indices inside a
 * descriptor point straight at items in the Faces output. A descriptor combines the edge's
 * valence, smoothness for interior edges, the adjacent face indices and the start and end vertex
 * indices.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using Line = Rhino.Geometry.Line;

using G = Grasshopper2;
using IO = GrasshopperIO;
using R = Rhino;

namespace SurfaceComponents.Freeform
{
    [G::Author("KimT")]
    [IO::IoId("00000000-9726-434c-84d6-c082cf8ed817")]
    public sealed class ExplodeSurface : Component
    {
        public ExplodeSurface()
            : base(new G::UI.Nomen(
                "Explode Surface",
                "Explode a surface into edges and faces.",
                "Surface",
                "Analysis",
                19,
                (G::UI.Rank)43))
        {
        }

        public ExplodeSurface(IO::IReader reader)
            : base(reader)
        {
            // Nothing to read.
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSurface("Surface", "Sf", "Surface to explode.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Faces", "Fc", "Individual faces of the input surface.",
                G::Parameters.Access.Twig);
            outputs.AddCurve("Edges", "Ed", "Individual edges of the input surface.",
                G::Parameters.Access.Twig);
            outputs.AddText("Types", "Ty", "Edge type descriptors.",
                G::Parameters.Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out object source);
            Brep brep = SurfaceBroker.ToBrep(source);

            if (brep is null)
            {
                access.AddError("Invalid Surface", "Surface could not be converted into Rhino compliant geometry.");
                return;
            }

            Brep[] faces = new Brep[brep.Faces.Count];
            Curve[] edges = new Curve[brep.Edges.Count];
            string[] types = new string[brep.Edges.Count];

            for (int i = 0; i < faces.Length; i++)
            {
                // Each face is copied into a standalone single-face Brep, with its meshes
                // duplicated as well.
                faces[i] = brep.Faces[i].DuplicateFace(true);
            }

            for (int i = 0; i < edges.Length; i++)
            {
                var edge = brep.Edges[i];
                edges[i] = edge.DuplicateCurve();

                // A typical result reads "interior smooth, faces[0, 1], verts[2, 5]". A valence
                // outside the four cases leaves this part empty, so the text starts with ",
                // faces[".
                string type = string.Empty;
                switch (edge.Valence)
                {
                    case EdgeAdjacency.None:
                        type += "orphaned";
                        break;
                    case EdgeAdjacency.Naked:
                        type += "naked";
                        break;
                    case EdgeAdjacency.Interior:
                        // Interior edges are told apart by whether the two faces meet smoothly or
                        // at a crease. The call passes no explicit angle tolerance.
                        if (edge.IsSmoothManifoldEdge())
                            type += "interior smooth";
                        else
                            type += "interior crease";
                        break;
                    case EdgeAdjacency.NonManifold:
                        type += "non-manifold";
                        break;
                }

                // AdjacentFaces gives face indices, listed here with a comma between them.
                type += $", faces[{string.Join(", ", edge.AdjacentFaces())}]";
                type += $", verts[{edge.StartVertex.VertexIndex}, {edge.EndVertex.VertexIndex}]";

                types[i] = type;
            }

            // The three twigs share one index order, so edge i's curve and its descriptor sit at
            // the same position.
            access.SetTwig<Brep>(0, faces);
            access.SetTwig<Curve>(1, edges);
            access.SetTwig<string>(2, types);
        }
    }
}
