/*
 * Reports travel costs on a graph: the cost of each edge in both directions and, when a start node
 * is given, the cheapest cost of reaching every node. Process checks the optional start and
 * evaluates the shared cost inputs through RouteCosts.Evaluate. It then derives a reverse cost for
 * each edge, and only after that runs the graph's cheapest-cost search. Each output twig is set
 * together with RouteCosts.NonFinite of its own values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-db2e-4bb8-88b4-706e81434291")]
    [Author("ObleDor")]
    public sealed class GraphCosts : ModularComponent
    {
        public GraphCosts()
          : base(new Grasshopper2.UI.Nomen("Travel Costs",
                                           "Evaluate the travel costs of all edges in a graph, and optionally the cheapest cost of reaching every node from a start node.",
                                           "Mesh", "Graph", 100, Grasshopper2.UI.Rank.Normal))
        { }

        public GraphCosts(IReader reader) : base(reader)
        { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            _ = inputs.RegularAdder.AddGraph("Graph", "Gf", "Graph to evaluate.", Access.Item);
            _ = inputs.RegularAdder.AddIndex("Start", "S", "Optional index of the node to measure reach from.", Access.Item, Requirement.MayBeMissing);

            // The shared cost inputs land at indices 2, 3 and 4 here. That is one lower than in
            // the route component, because this component has only one node input.
            FindRoute.AddCostInputs(inputs);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            _ = outputs.AddNumber("Node Costs", "Nc", "Cheapest cost of reaching each node from the start node, or null for unreachable nodes.",
                                  "Nodes", Grasshopper2.Eto.Drawing.OpenColor.Teal6, Access.Twig);

            _ = outputs.AddNumber("Edge Costs", "Ec", "Cost of travelling each edge from its start to its end node, null for impassable edges.",
                                  "Edges", Grasshopper2.Eto.Drawing.OpenColor.Cyan5, Access.Twig);

            _ = outputs.AddHiddenNumber("Reverse Costs", "Rc", "Cost of travelling each edge from its end to its start node, null for one-way and impassable edges.",
                                        "Edges", Grasshopper2.Eto.Drawing.OpenColor.Cyan6, Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem<Graph>(0, out Graph graph);

            // The return value records whether a start was supplied. A missing start is not an
            // error; it only skips the node costs.
            bool hasStart = access.GetItem(1, out int start);
            _ = access.GetTwig(2, out Twig<string>? variables);
            _ = access.GetItem(3, out string? edgeExpression);
            _ = access.GetItem(4, out string? nodeExpression);

            if (hasStart && (start < 0 || start >= graph.Nodes.Count))
            {
                access.AddError("Invalid Start", $"Start index {start} is not a node in the graph, which has {graph.Nodes.Count} nodes.");
                return;
            }

            RouteCosts? costs = RouteCosts.Evaluate(access, graph, variables?.NonNullItems,
                                                    edgeExpression, nodeExpression);

            if (costs is null)
            {
                return;
            }

            // One-way edges get NaN. Two-way edges take the separate reverse cost when one exists,
            // and the forward cost otherwise. Example: a two-way edge costing 5 with no reverse
            // array reports 5 in both directions.
            double[] reverse = new double[graph.Edges.Count];
            for (int i = 0; i < reverse.Length; i++)
            {
                if (!graph.Edges[i].Bidirectional)
                {
                    reverse[i] = double.NaN;
                    continue;
                }

                reverse[i] = costs.ReverseCosts is null ? costs.EdgeCosts[i] : costs.ReverseCosts[i];
            }

            // Leaves follow edge order, so leaf i belongs to edge i. Output 0 is written last
            // because it depends on the search.
            access.SetTwig(1, costs.EdgeCosts, null, RouteCosts.NonFinite(costs.EdgeCosts));
            access.SetTwig(2, reverse, null, RouteCosts.NonFinite(reverse));

            if (hasStart)
            {
                // This runs only with a valid start. It receives the raw reverse array, not the
                // NaN-filled copy built above.
                double[] nodes = graph.FindCheapestCosts(start, costs.EdgeCosts, costs.ReverseCosts, costs.NodeCosts);

                access.SetTwig(0, nodes, null, RouteCosts.NonFinite(nodes));
            }
            else
            {
                access.AddRemark("No Start", "Node costs are only computed when a start node is provided.");
            }
        }
    }
}
