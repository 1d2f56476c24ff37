/*
 * Collects the edges that border any of the requested face indices and returns each edge's curve
 * and index in two lists kept in step. The requested indices go into a hash set, so duplicates and
 * null entries have no effect. Process takes one branch by the kind of geometry SurfaceBroker
 * yields. A plain surface contributes its four iso-curves only when face 0 is asked for, a brep
 * tests each edge's adjacent faces, and a SubD tests each edge's faces by Id. Output order follows
 * the geometry's edge order, not the order of the requested faces.
 */
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;

namespace SurfaceComponents.Breps
{ 
    [Author("ObleDor")]
    [IoId("00000000-3a9a-47c5-ab5e-409b67e1ee79")]
    public sealed class EdgesFromFaces : Component
    {
        public EdgesFromFaces() : base(new Nomen("Edges From Faces",
                                                 "Find all surface edges adjacent to a given set of faces.",
                                                 "Surface", "Topology",
                                                 30, Rank.Normal)) { }

        public EdgesFromFaces(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // With the default box and face 0, the result is the set of edges bounding that one
            // face.
            inputs.AddSurface("Surface", "Sf", "Surface for edge search.", Access.Item)
                  .Set(new Box(Plane.WorldXY, new Interval(0, 5), new Interval(0, 3), new Interval(0, 1)));
            inputs.AddInteger("Faces", "Fc", "List of face indices.", Access.Twig)
                  .Set(0);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Edges", "Ed", "Found edge curves.", Access.Twig);
            outputs.AddInteger("Edge indices", "Ix", "Found edge indices.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // 1. Get Data
            access.GetItem(0, out object geometry);
            access.GetTwig(1, out Twig<int> twig);

            var edges = new List<Curve>();
            var indices = new List<int>(); 
            // NonNullItems skips empty entries, and the set makes a face listed twice count once.
            var verifier = new HashSet<int>(twig.NonNullItems);

            switch (SurfaceBroker.CastOrConvert(geometry, out var i_srf, out var i_brep, out var i_subd))
            {
                 case SurfaceLikeType.Surf:
                    // A single surface has only face 0, which borders all four edges.
                    if (verifier.Contains(0))
                    {
                        // West Edge
                        var w = i_srf.IsoCurve(IsoStatus.West);
                        // A null or invalid iso-curve is skipped without renumbering the others,
                        // so the indices stay fixed at 0 West, 1 South, 2 East, 3 North; a missing
                        // South edge leaves the indices 0, 2, 3.
                        if (w is object && w.IsValid)
                        {
                            edges.Add(w);
                            indices.Add(0);
                        }

                        // South Edge
                        var s = i_srf.IsoCurve(IsoStatus.South);
                        if (s is object && s.IsValid)
                        {
                            edges.Add(s);
                            indices.Add(1);
                        }

                        // East Edge
                        var e = i_srf.IsoCurve(IsoStatus.East);
                        if (e is object && e.IsValid)
                        {
                            edges.Add(e);
                            indices.Add(2);
                        }

                        // North Edge
                        var n = i_srf.IsoCurve(IsoStatus.North);
                        if (n is object && n.IsValid)
                        {
                            edges.Add(n);
                            indices.Add(3);
                        }
                    }
                    break;

                case SurfaceLikeType.Brep:
                    // Optimization: Iterate edges once.
                    foreach (var edge in i_brep.Edges)
                    {
                        // An edge lying between two requested faces must still appear once, and
                        // the break after the first match ensures this: two four-sided faces
                        // sharing an edge give 7 edges rather than 8.
                        var adj = edge.AdjacentFaces();
                        foreach (var i in adj)
                        {
                            if (verifier.Contains(i))
                            {
                                // Edge curves are copied so the outputs do not share the brep's
                                // own edge objects.
                                edges.Add(edge.DuplicateCurve());
                                indices.Add(edge.EdgeIndex);
                                break; // Stop checking faces for this edge
                            }
                        }
                    }
                    break;

                case SurfaceLikeType.SubD:
                    foreach (var edge in i_subd.Edges)
                    {
                        // SubD Topology check
                        for (int i = 0; i < edge.FaceCount; i++)
                        {
                            // Faces are matched by their SubD Id, not by their position in a face
                            // list, so the requested numbers must be SubD face Ids.
                            int faceId = (int)edge.FaceAt(i).Id;
                            if (verifier.Contains(faceId))
                            {
                                edges.Add(edge.ToNurbsCurve(true));
                                // The edge Id is reported, following the same Id convention as the
                                // faces.
                                indices.Add((int)edge.Id);
                                break;
                            }
                        }
                    }
                    break;

                case SurfaceLikeType.None:
                    // Unsupported input stops with an error before any output is set.
                    access.AddError("Invalid Type", "This surface type is not supported.");
                    return;
            }

            // 3. Assign Outputs
            access.SetTwig(0, edges.TwigFromList());
            access.SetTwig(1, indices.TwigFromList());
        }
    }
}
