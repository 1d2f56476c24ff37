/*
 * Computes one chosen metric for every node or every edge of a graph and outputs the values as a
 * twig. When a gradient is present, it also recolours the matching graph elements. Process
 * dispatches on the Metric value to one metric method, which returns an int[] or a double[]. The
 * ApplyGradient overloads then switch on that runtime array type. If the gradient has automatic
 * bounds, they stretch it over the data range. They rebuild either the node list or the edge list
 * with a display colour added to each element's metadata, and reuse the other list unchanged. Node
 * metrics return one value per node index, and edge length returns one value per edge index.
 * Colouring relies on that alignment.
 */
using System;
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types;
using Grasshopper2.UI;

using Extensions = Grasshopper2.Extensions;

namespace VectorComponents.Graphs
{
    [IoId(GUID)]
    [Author("ObleDor")]
    public sealed class GraphMetric : Component
    {
        private const string GUID = "00000000-06b3-42e2-aa17-498fd946eae4";
        public GraphMetric() : base(new Nomen("Graph Metrics", "Measure or compute one of several graph metrics.", "Mesh", "Graph", 200, Rank.Hidden, null)) { }
        public GraphMetric(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to operate on.", Access.Item, Requirement.MustExist);
            // NodeValence is the default metric when the input is left alone.
            inputs.AddEnum<Metric>("Metric", "Mt", "Metric to apply.", Metric.NodeValence, Access.Item, Requirement.MustExist);

            // The default gradient has automatic limits. The ApplyGradient methods detect this
            // through Mapping.HasAutomaticBounds and remap it to the actual minimum and maximum of
            // the computed values.
            inputs.AddGradient("Gradient", "Gr", "Optional gradient used to assign the metric values to the graph elements.", Access.Item, Requirement.MayBeMissing).Set(StandardGradients.Matter.WithAutomaticLimits(true, true));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gf", "Graph with modified node or edge meta data when the gradient input is set.", Access.Item);
            outputs.AddGeneric("Values", "Vl", "Measured or computed values for the given metric.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // inputs
            access.GetItem(0, out Graph graph);
            access.GetItem(1, out Metric metric);
            access.GetItem(2, out Gradient gradient);

            // algorithm
            Array values = null;
            switch (metric)
            {
                case Metric.NodeValence: values = ValenceMetric(graph); break;
                case Metric.GroupCount1: values = GroupCountMetric(graph, 1); break;
                case Metric.GroupCount2: values = GroupCountMetric(graph, 2); break;
                case Metric.GroupCount3: values = GroupCountMetric(graph, 3); break;
                case Metric.NeighbourNearest: values = NeighbourNearestMetric(graph); break;
                case Metric.NeighbourAverage: values = NeighbourAverageMetric(graph); break;
                case Metric.NeighbourFurthest: values = NeighbourFurthestMetric(graph); break;
                case Metric.EdgeLength: values = EdgeLengthMetric(graph); break;
            }

            if (gradient != null)
            {
                // Any metric whose numeric value lies from 0 through NeighbourFurthest is treated
                // as per-node, so the member order of the Metric enum matters. EdgeLength is the
                // only metric routed to edge colouring.
                if ((int)metric >= 0 && (int)metric <= (int)Metric.NeighbourFurthest)
                    graph = ApplyGradientToNodes(graph, values, gradient);
                else if (metric == Metric.EdgeLength)
                    graph = ApplyGradientToEdges(graph, values, gradient);
            }

            // outputs
            access.SetItem(0, graph);
            // The raw values are emitted whether or not a gradient was applied.
            access.SetTwig(1, Garden.ITwigFromList(values, null, null));
        }

        /// <summary>
        /// Picks the typed overload from the array's runtime element type. Any other array type
        /// returns the graph as given.
        /// </summary>
        private static Graph ApplyGradientToNodes(Graph graph, Array values, Gradient gradient)
        {
            if (values is int[] iv)
                return ApplyGradientToNodes(graph, iv, gradient);
            if (values is double[] dv)
                return ApplyGradientToNodes(graph, dv, gradient);
            return graph;
        }

        private static Graph ApplyGradientToNodes(Graph graph, int[] values, Gradient gradient)
        {
            // A null or empty value array leaves the graph untouched instead of building an empty
            // node list.
            if (values.IsNullOrEmpty())
                return graph;


            // Finds the value range so the gradient spans the data. For example, valences {2, 5,
            // 3} give min 2 and max 5, so RemapAutomatic(2, 5) maps 2 to one end of the gradient
            // and 5 to the other.
            if (gradient.Mapping.HasAutomaticBounds)
            {
                var min = int.MaxValue;
                var max = int.MinValue;

                for (var i = 0; i < values.Length; i++)
                {
                    min = Math.Min(min, values[i]);
                    max = Math.Max(max, values[i]);
                }

                gradient = gradient.RemapAutomatic(min, max);
            }

            // Node i is coloured with values[i], so the array must hold at least one entry per
            // node. ValenceMetric and GroupCountMetric produce exactly graph.Nodes.Count entries.
            var nodes = new Node[graph.Nodes.Count];
            var metaList = new MetaDataList();

            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var n = graph.Nodes[i];
                // Keeps whatever metadata the node already had and falls back to MetaData.Empty
                // when it has none. The colour is then added on top.
                var md = graph.Nodes.Attributes(n.Attributes) ?? MetaData.Empty;

                var col = gradient.ColourAt(values[i]);
                md = md.Add(StandardNames.Display.Colour, col);

                // The node keeps its location. Its attribute reference becomes the value returned
                // by metaList.Add, which points into the fresh metadata list passed to the new
                // Nodes.
                nodes[i] = new Node(n.Location, metaList.Add(md));
            }

            // replace the nodes but retain the edges
            return new Graph(new Nodes(nodes, metaList.ToArray()), graph.Edges);
        }

        private static Graph ApplyGradientToNodes(Graph graph, double[] values, Gradient gradient)
        {
            if (values.IsNullOrEmpty())
                return graph;


            // NaN and infinite values are skipped when finding the range. The neighbour metrics
            // use NaN for nodes with no counted edges. For example, {NaN, 1.5, 4.0} gives bounds
            // 1.5 to 4.0.
            if (gradient.Mapping.HasAutomaticBounds)
            {
                var min = double.PositiveInfinity;
                var max = double.NegativeInfinity;

                for (var i = 0; i < values.Length; i++)
                {
                    if (!double.IsNaN(values[i]) && !double.IsInfinity(values[i]))
                    {
                        min = Math.Min(min, values[i]);
                        max = Math.Max(max, values[i]);
                    }
                }

                // If every value was NaN or infinite, min is still positive infinity, so no usable
                // range exists and the graph is returned without colours.
                if (double.IsInfinity(min) || double.IsInfinity(max))
                    return graph;
                gradient = gradient.RemapAutomatic(min, max);
            }

            var nodes = new Node[graph.Nodes.Count];
            var metaList = new MetaDataList();

            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var n = graph.Nodes[i];
                var md = graph.Nodes.Attributes(n.Attributes) ?? MetaData.Empty;

                var col = gradient.ColourAt(values[i]);
                md = md.Add(StandardNames.Display.Colour, col);

                nodes[i] = new Node(n.Location, metaList.Add(md));
            }

            // replace the nodes but retain the edges
            return new Graph(new Nodes(nodes, metaList.ToArray()), graph.Edges);
        }

        /// <summary>
        /// Edge counterpart of the node dispatcher. Array types other than int[] and double[] leave
        /// the graph unchanged.
        /// </summary>
        private static Graph ApplyGradientToEdges(Graph graph, Array values, Gradient gradient)
        {
            if (values is int[] iv)
                return ApplyGradientToEdges(graph, iv, gradient);
            if (values is double[] dv)
                return ApplyGradientToEdges(graph, dv, gradient);
            return graph;
        }

        /// <summary>
        /// Colours edge i with values[i], so the array needs one entry per edge index. The min and
        /// max scan works as in the integer node version.
        /// </summary>
        private static Graph ApplyGradientToEdges(Graph graph, int[] values, Gradient gradient)
        {
            if (values.IsNullOrEmpty())
                return graph;


            if (gradient.Mapping.HasAutomaticBounds)
            {
                var min = int.MaxValue;
                var max = int.MinValue;

                for (var i = 0; i < values.Length; i++)
                {
                    min = Math.Min(min, values[i]);
                    max = Math.Max(max, values[i]);
                }

                gradient = gradient.RemapAutomatic(min, max);
            }

            var edges = new Edge[graph.Edges.Count];
            var metaList = new MetaDataList();

            for (var i = 0; i < graph.Edges.Count; i++)
            {
                var e = graph.Edges[i];
                var md = graph.Edges.Attributes(e.Attributes) ?? MetaData.Empty;

                var col = gradient.ColourAt(values[i]);
                md = md.Add(StandardNames.Display.Colour, col);

                // Endpoints and the Bidirectional flag are copied unchanged; only the metadata
                // reference is replaced.
                edges[i] = new Edge(e.A, e.B, e.Bidirectional, metaList.Add(md));
            }

            // replace the edges but retain the nodes
            return new Graph(graph.Nodes, new Edges(edges, metaList.ToArray()));
        }

        /// <summary>
        /// Same NaN and infinity filtering as the double node version. EdgeLength takes this path,
        /// since it returns double[].
        /// </summary>
        private static Graph ApplyGradientToEdges(Graph graph, double[] values, Gradient gradient)
        {
            if (values.IsNullOrEmpty())
                return graph;


            if (gradient.Mapping.HasAutomaticBounds)
            {
                var min = double.PositiveInfinity;
                var max = double.NegativeInfinity;

                for (var i = 0; i < values.Length; i++)
                {
                    if (!double.IsNaN(values[i]) && !double.IsInfinity(values[i]))
                    {
                        min = Math.Min(min, values[i]);
                        max = Math.Max(max, values[i]);
                    }
                }

                // No finite lengths means no range to map, so edges stay uncoloured.
                if (double.IsInfinity(min) || double.IsInfinity(max))
                    return graph;
                gradient = gradient.RemapAutomatic(min, max);
            }

            var edges = new Edge[graph.Edges.Count];
            var metaList = new MetaDataList();

            for (var i = 0; i < graph.Edges.Count; i++)
            {
                var e = graph.Edges[i];
                var md = graph.Edges.Attributes(e.Attributes) ?? MetaData.Empty;

                var col = gradient.ColourAt(values[i]);
                md = md.Add(StandardNames.Display.Colour, col);

                edges[i] = new Edge(e.A, e.B, e.Bidirectional, metaList.Add(md));
            }

            // replace the edges but retain the nodes
            return new Graph(graph.Nodes, new Edges(edges, metaList.ToArray()));
        }

        /// <summary>
        /// Each node's value is the count that Edges.TotalCount reports for that node index.
        /// </summary>
        private static int[] ValenceMetric(Graph graph)
        {
            var values = new int[graph.Nodes.Count];

            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var val = graph.Edges.TotalCount(i);
                values[i] = val;
            }

            return values;
        }

        /// <summary>
        /// Counts the items that LocalReach yields for each node within the given number of steps.
        /// The three GroupCount metrics call this with 1, 2 and 3 steps.
        /// </summary>
        private static int[] GroupCountMetric(Graph graph, int steps)
        {
            var values = new int[graph.Nodes.Count];

            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var count = 0;
                var results = graph.Edges.LocalReach(i, steps);
                foreach (var result in results)
                    count++;

                values[i] = count;
            }

            return values;
        }

        /// <summary>
        /// Only edges listed by OutgoingEdges and BothWaysEdges for node i are measured. Each
        /// length is taken between the edge's own endpoints A and B. A node with no such edges
        /// leaves min at infinity, which is stored as NaN.
        /// </summary>
        private static double[] NeighbourNearestMetric(Graph graph)
        {
            var values = new double[graph.Nodes.Count];

            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var min = double.PositiveInfinity;
                var allEdges = Extensions.ArrayEx.Chain(graph.Edges.OutgoingEdges(i), graph.Edges.BothWaysEdges(i));
                foreach (var edgeIndex in allEdges)
                {
                    var edge = graph.Edges[edgeIndex];
                    var a = graph.Nodes[edge.A].Location;
                    var b = graph.Nodes[edge.B].Location;
                    var dist = a.DistanceTo(b);
                    min = Math.Min(min, dist);
                }

                values[i] = double.IsInfinity(min) ? double.NaN : min;
            }

            return values;
        }

        /// <summary>
        /// Mirrors the nearest metric but keeps the largest edge length. An untouched negative
        /// infinity becomes NaN, so nodes without counted edges are excluded from automatic
        /// gradient bounds.
        /// </summary>
        private static double[] NeighbourFurthestMetric(Graph graph)
        {
            var values = new double[graph.Nodes.Count];

            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var max = double.NegativeInfinity;
                var allEdges = Extensions.ArrayEx.Chain(graph.Edges.OutgoingEdges(i), graph.Edges.BothWaysEdges(i));
                foreach (var edgeIndex in allEdges)
                {
                    var edge = graph.Edges[edgeIndex];
                    var a = graph.Nodes[edge.A].Location;
                    var b = graph.Nodes[edge.B].Location;
                    var dist = a.DistanceTo(b);
                    max = Math.Max(max, dist);
                }

                values[i] = double.IsInfinity(max) ? double.NaN : max;
            }

            return values;
        }

        /// <summary>
        /// Arithmetic mean of the counted edge lengths. For example, lengths 1, 2 and 6 give 9 / 3
        /// = 3. A node with n = 0 gets NaN instead of dividing by zero.
        /// </summary>
        private static double[] NeighbourAverageMetric(Graph graph)
        {
            var values = new double[graph.Nodes.Count];

            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var sum = 0.0;
                var n = 0;
                var allEdges = Extensions.ArrayEx.Chain(graph.Edges.OutgoingEdges(i), graph.Edges.BothWaysEdges(i));
                foreach (var edgeIndex in allEdges)
                {
                    var edge = graph.Edges[edgeIndex];
                    var a = graph.Nodes[edge.A].Location;
                    var b = graph.Nodes[edge.B].Location;
                    var dist = a.DistanceTo(b);
                    sum += dist;
                    n++;
                }

                values[i] = n == 0 ? double.NaN : (sum / n);
            }

            return values;
        }

        /// <summary>
        /// One length per edge, in edge order, which lets ApplyGradientToEdges pair edge i with
        /// values[i].
        /// </summary>
        private static double[] EdgeLengthMetric(Graph graph)
        {
            var values = new double[graph.Edges.Count];

            for (var i = 0; i < graph.Edges.Count; i++)
            {
                var edge = graph.Edges[i];
                var a = graph.Nodes[edge.A].Location;
                var b = graph.Nodes[edge.B].Location;
                var dist = a.DistanceTo(b);
                values[i] = dist;
            }

            return values;
        }
    }
}
