using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;

namespace SurfaceComponents.Breps
{
    /// <summary>
    /// Grasshopper component that sorts every edge of a surface, brep or SubD into one of five
    /// index lists; non-manifold edges (more than two faces) land in none of them.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-3868-4372-b007-d4189cff65bc")]
    public sealed class EdgesFromConcavity : Component, IPinCushion
    {
        public EdgesFromConcavity() : base(new Nomen("Edges From Concavity",
          "Classify all surface edges based on concavity, convexity, or lack thereof.",
          "Surface", "Topology",
          10, Rank.Normal))
        { }

        public EdgesFromConcavity(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Default input is an L-shaped extrusion capped at both ends, so the sample solid has
            // convex edges plus one concave edge at the inner corner.
            var rc = Extrusion.Create(new PolylineCurve(new Polyline(new[]
            {
                new Point3d(),
                new Point3d(5, 0 ,0),
                new Point3d(5, 2, 0),
                new Point3d(2, 2, 0),
                new Point3d(2, 4, 0),
                new Point3d(0, 4, 0),
                new Point3d()
            })), 2.0, true);

            inputs.AddSurface("Surface", "Sf", "Surface for edge classification.", Access.Item)
              .Set(rc.ToBrep());
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Convex Edges", "Cv", "Indices of all convex edges.", Access.Twig);
            outputs.AddInteger("Concave Edges", "Cc", "Indices of all concave edges.", Access.Twig);
            outputs.AddInteger("Mixed Edges", "Mx", "Indices of all edges with mixed concavity.", Access.Twig);
            outputs.AddInteger("Tangent Edges", "Tn", "Indices of all tangent edges.", Access.Twig);
            outputs.AddInteger("Naked Edged", "Nk", "Indices of all naked edges.", Access.Twig);
        }

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            // If we wanted to support more pins, we would just yield return more ids here.
            get { yield return AngularTolerancePin.Id; }
        }

        protected override void Process(IDataAccess access)
        {
            // 1. Collect Data
            access.GetItem(0, out object geometry);
            // With no pin attached the tolerance is zero, so any nonzero concavity counts as
            // convex or concave rather than tangent.
            if (!access.GetItem(AngularTolerancePin.Id, out Angle angle)) angle = Angle.FromRadians(0.0); // Default to Zero

            // adjust angle tolerance to be exact
            angle = angle.Reduced;
            double radians = angle.Radians;


            // buffers : convex, concave, mixed, tangent and naked
            var convex = new List<int>();
            var concave = new List<int>();
            var mixed = new List<int>();
            var tangent = new List<int>();
            var naked = new List<int>();

            // A brep edge goes to exactly one list: naked when it has fewer than two faces,
            // skipped when it has more than two, otherwise sorted by sampled concavity.
            void CategoriseBrep(BrepEdge edge)
            {
                if (edge == null)
                    return;

                var adj = edge.AdjacentFaces();

                // is this edge naked?
                if (adj.Length < 2)
                {
                    naked.Add(edge.EdgeIndex);
                    return;
                }

                // is this edge non-manifold?
                if (adj.Length > 2)
                {
                    // Non-manifold edges are left out of every output, so the five lists together
                    // can hold fewer indices than the edge count.
                    return;
                }

                var checkConvex = false;
                var checkConcave = false;

                var spans = edge.SpanCount;
                var degree = edge.Degree;
                var start = edge.Domain.Min;
                var end = edge.Domain.Max;

                // Samples scale with degree, for example a cubic edge asks for 15 samples per
                // span, so curved edges are tested at more points than linear ones.
                foreach (var span in edge.CreateSpanParameters(5 * degree))
                {
                    var c = edge.ConcavityAt(span, radians);
                    if (c == Concavity.Concave)
                        checkConcave = true;
                    else if (c == Concavity.Convex)
                        checkConvex = true;

                    // Once both signs have turned up the edge is mixed whatever the remaining
                    // samples say, so sampling stops early.
                    if (checkConvex && checkConcave)
                        break;
                }

                if (checkConvex && checkConcave)
                    mixed.Add(edge.EdgeIndex);
                else if (checkConvex)
                    convex.Add(edge.EdgeIndex);
                else if (checkConcave)
                    concave.Add(edge.EdgeIndex);
                else
                    tangent.Add(edge.EdgeIndex);

            }

            // SubD edges are sorted by tag first; only crease edges are measured, and an edge with
            // any other tag (other than smooth) reaches no list.
            void CategoriseSubD(SubDEdge edge)
            {
                if (edge == null) return;

                // Naked / Boundary
                if (edge.FaceCount < 2)
                {
                    naked.Add((int)edge.Id);
                    return;
                }

                if (edge.FaceCount > 2)
                {
                    return;
                }

                // Fast Check: Trust the Tags!
                // Smooth tags = Flat/Tangent
                if (edge.Tag == SubDEdgeTag.Smooth || edge.Tag == SubDEdgeTag.SmoothX)
                {
                    tangent.Add((int)edge.Id);
                    return;
                }

                // Sharp Crease -> Calculate Angle Manually
                if (edge.Tag == SubDEdgeTag.Crease)
                {
                    // The crease is measured at both ends, so an edge that turns from convex at
                    // one vertex to concave at the other comes out as mixed.
                    double aStart = GetAngleAtVertex(edge, 0);
                    double aEnd = GetAngleAtVertex(edge, 1);

                    // Positive angles beyond the tolerance mean convex and negative ones mean
                    // concave; for example, with a tolerance of 0.1 rad, ends at 0.5 and -0.3 give
                    // mixed.
                    bool isConvex = aStart > radians || aEnd > radians;
                    bool isConcave = aStart < -radians || aEnd < -radians;

                    if (isConvex && isConcave) mixed.Add((int)edge.Id);
                    else if (isConvex) convex.Add((int)edge.Id);
                    else if (isConcave) concave.Add((int)edge.Id);
                    else tangent.Add((int)edge.Id); // Crease tag but flat
                }
            }

            // 2. Logic
            switch (SurfaceBroker.CastOrConvert(geometry, out var i_srf, out var i_brep, out var i_subd))
            {
                case SurfaceLikeType.Surf:
                    foreach (var edge in i_srf.ToBrep().Edges)
                        CategoriseBrep(edge);
                    break;

                case SurfaceLikeType.Brep:
                    foreach (var edge in i_brep.Edges)
                        CategoriseBrep(edge);
                    break;

                case SurfaceLikeType.SubD:
                    // Update the mesh cache first
                    i_subd.UpdateSurfaceMeshCache(false);

                    foreach (var edge in i_subd.Edges)
                        CategoriseSubD(edge);
                    break;

                case SurfaceLikeType.None:
                    // Returns before any output is set, so every output stays empty on unsupported
                    // input.
                    access.AddError("Invalid Type", "This surface type is not supported.");
                    return;
            }

            // 3. Assign Outputs
            access.SetTwig(0, convex.TwigFromList());
            access.SetTwig(1, concave.TwigFromList());
            access.SetTwig(2, mixed.TwigFromList());
            access.SetTwig(3, tangent.TwigFromList());
            access.SetTwig(4, naked.TwigFromList());
        }
        /// <summary>
        /// Returns how far the two faces' directions away from the crease at one end deviate from a
        /// straight line, made negative when the summed face normals point away from the summed directions.
        /// </summary>
        private double GetAngleAtVertex(SubDEdge edge, int vertexIndex)
        {
            var vStart = vertexIndex == 0 ? edge.VertexFrom : edge.VertexTo;
            var vEnd = vertexIndex == 0 ? edge.VertexTo : edge.VertexFrom;

            var f1 = edge.FaceAt(0);
            var f2 = edge.FaceAt(1);

            // Get the in-plane direction vector for each face away from the crease
            var v1 = GetFaceDirection(f1, vStart, vEnd);
            var v2 = GetFaceDirection(f2, vStart, vEnd);

            v1.Unitize();
            v2.Unitize();

            // Get Normals (Assumes Control Net Normal is available/correct)
            // For SubD, CenterNormal is usually a good proxy for the tangent plane
            var n1 = f1.ControlNetCenterNormal;
            var n2 = f2.ControlNetCenterNormal;

            // Robust Angle Logic:
            // Sum the tangent vectors. If normals align with this sum,
            // they are on the same side (Hill). If not, they are opposed (Valley).
            var faceSum = v1 + v2;
            var normalSum = n1 + n2;

            double angle = Math.PI - Vector3d.VectorAngle(v1, v2);

            // If normals generally point away from the combined tangent
            if (normalSum.IsParallelTo(faceSum, Math.PI / 2) < 0)
            {
                angle = -angle;
            }

            return angle;
        }

        // Projects a face onto the plane defined by the crease edge
        private static Vector3d GetFaceDirection(SubDFace face, SubDVertex vHere, SubDVertex vThere)
        {
            // Helper to get vertex at wrapped index
            SubDVertex V(int index) => face.VertexAt(Maths.Wrap(index, 0, face.VertexCount));

            SubDVertex vFace = null;

            // Find the vertex in this face that is opposite to 'vThere' (relative to 'vHere')
            // AND ensure 'vHere' is actually a corner of this face.

            for (int i = 0; i < face.VertexCount; i++)
            {
                // Check if current iteration matches vHere
                if (V(i).Id == vHere.Id)
                {
                    // Case A: The face order is ... -> vHere -> vThere -> ...
                    // The opposite vertex is the previous one (i - 1)
                    if (V(i + 1).Id == vThere.Id)
                    {
                        vFace = V(i - 1);
                        break;
                    }
                    // Case B: The face order is ... -> vThere -> vHere -> ...
                    // The opposite vertex is the next one (i + 1)
                    else if (V(i - 1).Id == vThere.Id)
                    {
                        vFace = V(i + 1);
                        break;
                    }
                    else
                    {
                        // ERROR: vHere is in the face, but vThere is NOT adjacent to it.
                        // This implies the caller supplied a vertex that isn't part of this edge.
                        return Vector3d.Unset;
                    }
                }
            }

            // Project point onto the plane
            var plane = new Plane(vHere.ControlNetPoint, vThere.ControlNetPoint - vHere.ControlNetPoint);
            // If vHere is not a corner of this face, vFace is still null at this point.
            return plane.ClosestPoint(vFace.ControlNetPoint) - plane.Origin;

        }
    }
}
