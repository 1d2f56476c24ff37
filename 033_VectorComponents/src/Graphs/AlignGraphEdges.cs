/*
 * Reorients graph edges so that each runs with, rather than against, a vector field. Process walks
 * the edges in order and scores each edge's straight segment with MeasureAlignment. When the score
 * is negative it swaps the edge's end nodes and counts the swap. MeasureAlignment splits the
 * segment into Sampling equal spans and hands each span to RecursiveSample, which subdivides where
 * the alignment changes quickly. Both read the field only through GetAlignmentAt, and node
 * positions, attributes and two-way flags are carried over.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-d2e0-4b63-b45e-eff5de9e4c00")]
    [Author("ObleDor")]
    public sealed class AlignGraphEdges : Component
    {
        public AlignGraphEdges() : base(new Nomen("Align Graph Edges", "Align the edges in a graph to follow a vector field.", "Mesh", "Graph", 100, Rank.Obscure)) { }
        public AlignGraphEdges(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to align.");
            inputs.AddField("Direction", "Dr", "Underlying directional field.");
            inputs.AddBoolean("Two-Way", "2W", "If true, two-way edges are aligned as well.").Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gf", "Graph with aligned edges.");
            outputs.AddInteger("Alignments", "Al", "Number of flipped edges.");
        }

        protected override void Process(IDataAccess access)
        {
            // Get inputs.
            access.GetItem(0, out Graph graph);
            access.GetItem(1, out Field field);
            access.GetItem(2, out bool twoWays);

            // Process.
            Edge[] edges = new Edge[graph.Edges.Count];
            int count = 0;

            for (int i = 0; i < graph.Edges.Count; i++)
            {
                Edge edge = graph.Edges[i];

                // With Two-Way false, bidirectional edges are copied untouched and never counted;
                // with the default true they are measured like any other edge.
                if (edge.Bidirectional && !twoWays) // Skip two-way edges if configured.
                {
                    edges[i] = edge; // Add the edge as-is.
                    continue;
                }

                int a = edge.A;
                int b = edge.B;

                var node0 = graph.Nodes[a];
                var node1 = graph.Nodes[b];

                Line line = new Line(node0.Location, node1.Location);

                // The score is a signed, length-weighted sum, so only a strictly negative value
                // flips the edge. A zero score, as for a zero-length edge whose tangent is the
                // zero vector, leaves it alone. The third argument is the subdivision threshold,
                // in dot-product units.
                if (MeasureAlignment(line, field, 0.17453292519943295) < 0.0) // Flipping is required.
                {
                    count++;

                    Maths.Swap(ref a, ref b);

                    // Only the endpoints change, so the existing attribute reference still matches
                    // the reused attribute array below.
                    edges[i] = new Edge(a, b, edge.Bidirectional, edge.Attributes);
                }
                else
                {
                    edges[i] = edge; // No flipping required; add the edge as-is.
                }
            }

            // Set outputs.
            access.SetItem(0, count == 0 ? graph : new Graph(graph.Nodes, new Edges(edges, graph.Edges.ToAttributeArray())));
            access.SetItem(1, count);
        }


        const int Sampling = 6;

        /// <summary>
        /// Approximates the integral, along the line, of the dot product between the unit field
        /// vector and the line's unit tangent. Example: a field pointing exactly along a 5-unit
        /// line gives 1 everywhere and a result of 5, and the reversed field gives -5. Adjacent
        /// spans share their end samples.
        /// </summary>
        public static double MeasureAlignment(Line line, Field field, double dotDifferenceThreshold = 0.1)
        {
            Vector3d desired = line.UnitTangent;

            double sum = 0.0;
            double prev = 0.0;
            double prevValue = GetAlignmentAt(field, line.PointAt(0.0), desired);

            for (int i = 0; i < Sampling; i++)
            {
                double next = (i + 1) / (double)Sampling;
                double nextValue = GetAlignmentAt(field, line.PointAt(next), desired);

                sum += RecursiveSample(field, prev, next, prevValue, nextValue, line, desired, dotDifferenceThreshold, 0);

                prev = next;
                prevValue = nextValue;
            }

            return sum;
        }

        static double RecursiveSample(Field field, double t0, double t1, double d0, double d1, Line line, Vector3d direction, double threshold, int depth)
        {
            double middle = (t0 + t1) / 2;
            double dM = GetAlignmentAt(field, line.PointAt(middle), direction);

            // A span is halved when its middle sample differs from either end by more than the
            // threshold, down to depth 6, so each of the 6 starting spans can become at most 64
            // pieces.
            if (Math.Abs(d0 - dM) > threshold || Math.Abs(dM - d1) > threshold)
            {
                const int max = 6;

                if (depth < max)
                {
                    return RecursiveSample(field, t0, middle, d0, dM, line, direction, threshold, depth + 1) + RecursiveSample(field, middle, t1, dM, d1, line, direction, threshold, depth + 1);
                }
            }

            double length = line.Length * (t1 - t0);

            // Each piece adds the mean of its three samples times its share of the line length;
            // samples 1, 0.5 and 0 over a 2-unit piece add 1.0.
            return (d0 + dM + d1) / 3 * length;
        }

        static double GetAlignmentAt(Field field, Point3d point, Vector3d direction)
        {
            Vector3d v = field.VectorAt(point);
            // A zero field vector cannot be unitized and counts as 0; otherwise the result lies in
            // [-1, 1].
            return v.Unitize() ? v * direction : 0.0;
        }
    }
}
