/*
 * Finds the cheapest route between two node indices of a graph and breaks it into per-step
 * outputs. Process checks both indices against the node count and turns the cost inputs into edge,
 * reverse and node cost arrays through RouteCosts.Evaluate. It then asks the graph for the
 * cheapest route. From that route it rebuilds the node sequence, the edge sequence and the running
 * cost at each node, and draws a polyline through the node locations. AddCostInputs is static and
 * is also called by the travel cost component, so both components get the same three trailing cost
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Graphs;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-417e-4f6a-bee9-6461879d380a")]
    [Author("ObleDor")]
    public sealed class FindRoute : ModularComponent
    {
        public FindRoute()
          : base(new Grasshopper2.UI.Nomen("Find Route",
                                           "Find the cheapest route between two nodes in a graph.",
                                           "Mesh", "Graph", 100, Grasshopper2.UI.Rank.Normal))
        { }

        public FindRoute(IReader reader) : base(reader)
        { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            _ = inputs.RegularAdder.AddGraph("Graph", "Gf", "Graph to search.", Access.Item);
            _ = inputs.RegularAdder.AddIndex("Start", "Na", "Index of the node at the start of the route.", Access.Item);
            _ = inputs.RegularAdder.AddIndex("End", "Nb", "Index of the target node.", Access.Item);

            // The cost inputs come after Graph, Start and End, so Process reads them at indices 3,
            // 4 and 5; adding an input before this call shifts those indices.
            AddCostInputs(inputs);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            _ = outputs.AddPolyline("Route", "Rt", "Polyline through the nodes of the cheapest route.", "Route", OpenColor.Teal6, Access.Item);
            _ = outputs.AddNumber("Cost", "Cs", "Total cost of the cheapest route.", "Route", OpenColor.Teal7, Access.Item);
            _ = outputs.AddHiddenInteger("Nodes", "Nd", "Indices of the nodes along the route.", "Steps", OpenColor.Indigo5, Access.Twig);
            _ = outputs.AddHiddenInteger("Edges", "Ed", "Indices of the edges along the route.", "Steps", OpenColor.Indigo6, Access.Twig);
            _ = outputs.AddHiddenNumber("Arrivals", "Ar", "Accumulated cost on arrival at each node along the route.", "Steps", OpenColor.Indigo7, Access.Twig);
        }

        /// <summary>
        /// Adds the cost variable, edge and node cost inputs, and sets their presets
        /// and custom icons. Shared with the graph cost analysis component.
        /// </summary>
        internal static void AddCostInputs(ModularInputAdder inputs)
        {
            TextParameter variables = inputs.AddHiddenText("Variables", "Vr", "Variable declarations of the form 'name = Meta.Name ?? fallback', one per line.",
                                                           "Costs", OpenColor.Orange5, Access.Twig, Requirement.MayBeMissing);

            TextParameter edgeExpression = inputs.AddHiddenText("Edge Expression", "Ex", "Expression for the cost of travelling an edge. Built-in variables are `length`, `run`, `rise`, `grade` and `inf`.",
                                                                "Costs", OpenColor.Yellow7, Access.Item, Requirement.MayBeMissing);
            TextParameter nodeExpression = inputs.AddHiddenText("Node Expression", "Nx", "Expression for the cost of passing through a node.",
                                                                "Costs", OpenColor.Yellow8, Access.Item, Requirement.MayBeMissing);

            // With these defaults, an unedited component costs each edge by the built-in length
            // variable and charges nothing for passing through nodes.
            edgeExpression.Set("length");
            nodeExpression.Set("0");

            RouteCosts.AddEdgePresets(edgeExpression);
            RouteCosts.AddNodePresets(nodeExpression);

            // Explicit icon keys, rather than relying on naming conventions.
            variables.CustomValues.Set("__icon", "CostVariables");
            edgeExpression.CustomValues.Set("__icon", "CostEdges");
            nodeExpression.CustomValues.Set("__icon", "CostNodes");
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem<Graph>(0, out Graph graph);
            _ = access.GetItem(1, out int start);
            _ = access.GetItem(2, out int end);

            _ = access.GetTwig(3, out Twig<string>? variables);
            _ = access.GetItem(4, out string? edgeExpression);
            _ = access.GetItem(5, out string? nodeExpression);

            // Both indices are checked before any cost is evaluated. A node outside 0 to
            // Nodes.Count - 1 stops the solution with an error and sets no outputs.
            if (start < 0 || start >= graph.Nodes.Count)
            {
                access.AddError("Invalid Start", $"Start index {start} is not a node in the graph, which has {graph.Nodes.Count} nodes.");
                return;
            }

            if (end < 0 || end >= graph.Nodes.Count)
            {
                access.AddError("Invalid End", $"End index {end} is not a node in the graph, which has {graph.Nodes.Count} nodes.");
                return;
            }

            // Only non-null variable lines are passed on; a null result from Evaluate ends
            // processing with no outputs set.
            RouteCosts? costs = RouteCosts.Evaluate(access, graph, variables?.NonNullItems,
                                                    edgeExpression, nodeExpression);

            if (costs is null)
            {
                return;
            }

            Route? route = graph.FindCheapestRoute(start, end,
                                                   costs.EdgeCosts, costs.ReverseCosts, costs.NodeCosts,
                                                   out double cost);

            // A null route means the end cannot be reached from the start, and this is reported as
            // a warning rather than an error.
            if (route is null)
            {
                access.AddWarning("Unreachable", $"Node {end} cannot be reached from node {start}.");
                return;
            }

            access.SetItem(1, cost);

            // A route with no edges still yields one node, the start. Otherwise the walk supplies
            // the node sequence, and the loop below relies on it having one more entry than the
            // route has edges.
            int[] nodes = route.Count == 0
              ? new[] { start }
              : route.WalkNodes(graph).Select(n => n.Item2).ToArray();

            int[] edges = new int[route.Count];
            double[] arrivals = new double[nodes.Length];

            bool reversed;
            for (int i = 0; i < route.Count; i++)
            {
                edges[i] = route.EdgeAt(i, out reversed);
                // An edge walked backwards uses its reverse cost when a reverse array exists;
                // otherwise it uses the forward cost.
                double travel = reversed && costs.ReverseCosts is not null ? costs.ReverseCosts[edges[i]] : costs.EdgeCosts[edges[i]];
                // Node costs are charged only for nodes that are passed through: the start is
                // skipped, and the final node at index route.Count is never read in this loop.
                // Example: edges costing 3 and 4 with a middle node cost of 1 give arrivals 0, 3
                // and 8.
                double crossing = i > 0 ? costs.NodeCosts[nodes[i]] : 0.0;

                arrivals[i + 1] = arrivals[i] + crossing + travel;
            }

            // A polyline needs at least two points, so a route with no edges leaves the Route
            // output empty.
            if (nodes.Length > 1)
            {
                access.SetItem(0, new Polyline(nodes.Select(n => graph.Nodes[n].Location)));
            }

            // Each node and edge index is emitted with the attributes looked up from the graph for
            // that element.
            access.SetTwig(2, nodes, nodes.Select(n => graph.Nodes.Attributes(graph.Nodes[n].Attributes)).ToArray());
            access.SetTwig(3, edges, edges.Select(e => graph.Edges.Attributes(graph.Edges[e].Attributes)).ToArray());
            access.SetTwig(4, arrivals);
        }
    }
}
