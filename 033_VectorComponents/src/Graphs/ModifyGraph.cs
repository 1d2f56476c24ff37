/*
 * Applies a user-given list of graph actions to one graph, in order, and outputs the result.
 * Integer inputs are turned into GraphAction values and attribute wipes are done first. Each
 * remaining action then either rebuilds the graph with changed edge directions, or fills fresh
 * node and edge cull patterns that ApplyCull removes before the next action runs. Actions that
 * need to know which edges lie on a cycle share a cached set of those edge indices, computed once
 * per graph instance. The static Cull helpers only read the graph and set flags in the array they
 * receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;
using GH_Graph = Grasshopper2.Types.Graphs.Graph;

namespace VectorComponents.Graphs
{
    [Author("JaneDoe")]
    [IoId("00000000-69c6-449a-944d-64bc4f0eaa60")]
    public sealed class ModifyGraph : Component
    {
        /// <summary>
        /// The Nomen gives the display name, the description and the 'Mesh' / 'Graph' category pair
        /// for the component.
        /// </summary>
        public ModifyGraph() : base(new Nomen("Modify Graph", "Modify a graph by applying a sequence of actions.", "Mesh", "Graph", 100, Rank.Obscure)) { }
        /// <summary>
        /// Used when a saved component is read back through GrasshopperIO.
        /// </summary>
        public ModifyGraph(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to modify.", Access.Item);
            // Twig access hands Process the whole list of actions for each graph, so their order
            // in the list is the order they run in.
            var modifiers = (Parameter<int>)inputs.AddInteger("Modifiers", "Md", "List of graph modifier actions.", Access.Twig, Requirement.MustExist);
            // Offers each GraphAction value as a named preset, so users can pick actions instead
            // of typing their integer values.
            modifiers.Presets.AddEnum<GraphAction>();
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gf", "Graph with modified properties.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // Culling actions get fresh cull patterns in the loop, while every other action leaves
            // both patterns null, so ApplyCull does nothing for them.
            bool IsCullingAction(GraphAction a) => IsEdgeCullingAction(a) || IsNodeCullingAction(a);
            bool IsEdgeCullingAction(GraphAction a)
            {
                switch (a)
                {
                    case GraphAction.RemoveOneWayEdges:
                    case GraphAction.RemoveTwoWayEdges:
                    case GraphAction.RemoveTipEdges:
                    case GraphAction.RemoveJointEdges:
                    case GraphAction.RemoveSpurEdges:
                    case GraphAction.RemoveCircuitEdges:
                    case GraphAction.RemoveDeadEndEdges:
                        return true;
                }
                return false;
            }
            bool IsNodeCullingAction(GraphAction a)
            {
                switch (a)
                {
                    case GraphAction.RemoveIsolatedNodes:
                    case GraphAction.RemoveTipNodes:
                    case GraphAction.RemoveJointNodes:
                    case GraphAction.RemoveSpurNodes:
                    case GraphAction.RemoveCircuitNodes:
                    case GraphAction.RemoveSourceNodes:
                    case GraphAction.RemoveSinkNodes:
                    case GraphAction.RemoveCulDeSacNodes:
                        return true;
                }
                return false;
            }
            // These four actions need the set of edges lying on some cycle, so the loop makes sure
            // that set is computed for the current graph before they run.
            bool IsCircuitAction(GraphAction a)
            {
                switch (a)
                {
                    case GraphAction.RemoveSpurNodes:
                    case GraphAction.RemoveSpurEdges:
                    case GraphAction.RemoveCircuitNodes:
                    case GraphAction.RemoveCircuitEdges:
                        return true;
                }
                return false;
            }
            
            access.GetItem<GH_Graph>(0, out GH_Graph graph);
            access.GetTwig<int>(1, out Twig<int> modifiers);
            // Unknown integers are dropped with a warning, and the array keeps input order and
            // duplicates.
            var modifierActions = ToModifierActionList(access, modifiers);

            // Pre-process properties
            if (modifierActions.Contains(GraphAction.WipeNodeAttributes))
            {
                // Wipes happen once, up front, wherever and however often they appear in the list,
                // so a wipe listed after other actions still applies to the graph those actions
                // receive.
                graph = graph.WithoutNodeAttributes();
            }
            if (modifierActions.Contains(GraphAction.WipeEdgeAttributes))
            {
                graph = graph.WithoutEdgeAttributes();
            }

            // For culling at the end of each action
            bool[] edgeCull = null;
            bool[] nodeCull = null;
            // Removes edges first, then nodes, from the graph as it stands after the current
            // action, then resets both patterns so the next action starts with none. Each pattern
            // must hold exactly one flag per current element, otherwise an exception is thrown.
            void ApplyCull()
            {
                if (edgeCull != null)
                {
                    if (edgeCull.Length != graph.Edges.Count)
                    {
                        throw new InvalidOperationException("Edge culling requires a 1:1 mapping between the graph edges and the culling pattern.");
                    }
                    graph = graph.RemoveEdges(edgeCull);
                }
                if (nodeCull != null)
                {
                    if (nodeCull.Length != graph.Nodes.Count)
                    {
                        throw new InvalidOperationException("Node culling requires a 1:1 mapping between the graph nodes and the culling pattern.");
                    }
                    graph = graph.RemoveNodes(nodeCull);
                }
                // Clearing here keeps a later non-culling action, which never creates patterns,
                // from removing anything.
                edgeCull = null;
                nodeCull = null;
            }

            // Caches the edge indices that lie on at least one cycle, together with the graph they
            // were found in. The reference check below recomputes them only after the graph object
            // has been replaced.
            var circuitEdges = (graph: (GH_Graph)null, circuits: (HashSet<int>)null);

            foreach (var action in modifierActions)
            {
                
                if (IsCircuitAction(action))
                {
                    if (!ReferenceEquals(circuitEdges.graph, graph))
                    {
                        var circuits = new HashSet<int>();
                        for (int i = 0; i < graph.Edges.Count; ++i)
                        {
                            var edge = graph.Edges[i];
                            // An edge already collected as part of an earlier cycle is known to be
                            // on a circuit, so searching from it again would only add the same
                            // answer.
                            if (circuits.Contains(i))
                            {
                                continue;
                            }
                            // A null route means no cycle passes through edge i, which leaves it
                            // out of the set and makes it a spur edge for the circuit actions.
                            var routeFromA = Route.FindAnyCycleContainingEdge(graph, i);
                            if (routeFromA != null)
                            {
                                for (int j = 0; j < routeFromA.Count; ++j)
                                {
                                    circuits.Add(routeFromA.EdgeAt(j));
                                }
                            }
                        }
                        circuitEdges = (graph: graph, circuits: circuits);
                    }
                }
                
                if (IsCullingAction(action))
                {
                    // Start by producing trivial cull patterns which don't affect the graph
                    edgeCull = new bool[graph.Edges.Count];
                    // Both patterns are sized to the graph as it is now. A node action leaves the
                    // edge pattern all false and the other way round, so ApplyCull removes nothing
                    // on the untouched side.
                    nodeCull = new bool[graph.Nodes.Count];
                }

                switch (action)
                {
                    case GraphAction.MakeOneWay:
                        // Direction actions rebuild the graph from the same nodes and a
                        // transformed edge list, which makes the cached circuit set stale by
                        // reference.
                        graph = new GH_Graph(graph.Nodes, graph.Edges.MakeAllOneWay());
                        break;
                    case GraphAction.MakeTwoWay:
                        graph = new GH_Graph(graph.Nodes, graph.Edges.MakeAllTwoWay());
                        break;
                    case GraphAction.FlipEdges:
                        graph = new GH_Graph(graph.Nodes, graph.Edges.FlipAll(true, true));
                        break;
                    case GraphAction.RemoveIsolatedNodes:
                        CullIsolatedNodes(graph, nodeCull);
                        break;
                    case GraphAction.RemoveTipNodes:
                        CullTipNodes(graph, nodeCull);
                        break;
                    case GraphAction.RemoveJointNodes:
                        CullJointNodes(graph, nodeCull);
                        break;
                    case GraphAction.RemoveSourceNodes:
                        CullSourceNodes(graph, nodeCull);
                        break;
                    case GraphAction.RemoveSinkNodes:
                        CullSinkNodes(graph, nodeCull);
                        break;
                    case GraphAction.RemoveCulDeSacNodes:
                        CullCulDeSacNodes(graph, nodeCull);
                        break;
                    case GraphAction.RemoveCircuitNodes:
                        CullCircuitNodes(graph, nodeCull, circuitEdges.circuits);
                        break;
                    case GraphAction.RemoveSpurNodes:
                        CullSpurNodes(graph, nodeCull, circuitEdges.circuits);
                        break;
                    case GraphAction.RemoveOneWayEdges:
                        CullOneWayEdges(graph, edgeCull);
                        break;
                    case GraphAction.RemoveTwoWayEdges:
                        CullTwoWayEdges(graph, edgeCull);
                        break;
                    case GraphAction.RemoveDeadEndEdges:
                        CullDeadEndEdges(graph, edgeCull);
                        break;
                    case GraphAction.RemoveTipEdges:
                        CullTipEdges(graph, edgeCull);
                        break;
                    case GraphAction.RemoveJointEdges:
                        CullJointEdges(graph, edgeCull);
                        break;
                    case GraphAction.RemoveCircuitEdges:
                        CullCircuitEdges(graph, edgeCull, circuitEdges.circuits);
                        break;
                    case GraphAction.RemoveSpurEdges:
                        CullSpurEdges(graph, edgeCull, circuitEdges.circuits);
                        break;
                    // Already handled before the loop, so nothing is done here.
                    case GraphAction.WipeNodeAttributes:
                    case GraphAction.WipeEdgeAttributes:
                        break;
                }
                // Runs after every action, so later actions see the culled graph; for example,
                // listing RemoveTipNodes twice judges tips the second time against the graph left
                // by the first.
                ApplyCull();
            }

            access.SetItem(0, graph);
        }

        /// <summary>
        /// Converts each non-null integer to a GraphAction when the enum defines that value. A
        /// value with no matching member is reported by a warning and skipped, while valid repeats
        /// are kept so that action runs again.
        /// </summary>
        private static GraphAction[] ToModifierActionList(IDataAccess access, Twig<int> twig)
        {
            var actions = new List<GraphAction>();
            // A null twig yields an empty array, and the graph then passes through unchanged.
            if (twig != null)
            {
                foreach (var o in twig.NonNullItems)
                {
                    if (Enum.IsDefined(typeof(GraphAction), o))
                    {
                        actions.Add((GraphAction)o);
                    }
                    else
                    {
                        access.AddWarning("Invalid Modifier", $"There is no graph modifier action associated with the constant '{o}'.");
                    }
                }
            }
            return actions.ToArray();
        }

        /// <summary>
        /// Marks node i when all three of its edge counts are zero. The loop bound is the pattern
        /// length, which Process sizes to the node count.
        /// </summary>
        private static void CullIsolatedNodes(GH_Graph graph, bool[] cull)
        {
            // Isolated nodes have no connected edges
            for (int i = 0; i < cull.Length; ++i)
            {
                if (graph.Edges.BothWaysCount(i) == 0
                    && graph.Edges.IncomingCount(i) == 0
                    && graph.Edges.OutgoingCount(i) == 0)
                {
                    cull[i] = true;
                }
            }
        }

        /// <summary>
        /// Degree is the sum of the three counts. For example, one two-way edge and nothing else
        /// gives 1 and the node is marked, while one incoming plus one outgoing edge gives 2 and
        /// the node stays.
        /// </summary>
        private static void CullTipNodes(GH_Graph graph, bool[] cull)
        {
            // Tip nodes are ones with a single connected edge
            for (int i = 0; i < cull.Length; ++i)
            {
                if (graph.Edges.BothWaysCount(i)
                    + graph.Edges.IncomingCount(i)
                    + graph.Edges.OutgoingCount(i) == 1)
                {
                    cull[i] = true;
                }
            }
        }

        /// <summary>
        /// A node with outgoing edges and also a single two-way edge is not marked, because
        /// BothWaysCount must be zero.
        /// </summary>
        private static void CullSourceNodes(GH_Graph graph, bool[] cull)
        {
            // Sources have no bilateral edges or incoming edges, but have
            // outgoing edges
            for (int i = 0; i < cull.Length; ++i)
            {
                if (graph.Edges.BothWaysCount(i) == 0
                    && graph.Edges.IncomingCount(i) == 0
                    && graph.Edges.OutgoingCount(i) > 0)
                {
                    cull[i] = true;
                }
            }
        }
        
        private static void CullSinkNodes(GH_Graph graph, bool[] cull)
        {
            // Sinks have no bilateral edges or outgoing edges, but have
            // incoming edges
            for (int i = 0; i < cull.Length; ++i)
            {
                if (graph.Edges.BothWaysCount(i) == 0
                    && graph.Edges.IncomingCount(i) > 0
                    && graph.Edges.OutgoingCount(i) == 0)
                {
                    cull[i] = true;
                }
            }
        }
        
        /// <summary>
        /// A node with one two-way edge plus any one-way edge is not marked; only a lone two-way
        /// edge qualifies.
        /// </summary>
        private static void CullCulDeSacNodes(GH_Graph graph, bool[] cull)
        {
            // Cul-de-sacs have one bilateral edge but no incoming or outgoing edges
            for (int i = 0; i < cull.Length; ++i)
            {
                if (graph.Edges.BothWaysCount(i) == 1
                    && graph.Edges.IncomingCount(i) == 0
                    && graph.Edges.OutgoingCount(i) == 0)
                {
                    cull[i] = true;
                }
            }
        }

        /// <summary>
        /// The test is degree above 2, so a node on a simple path (degree 2) is kept, and a
        /// branching node with three edges of any direction is marked.
        /// </summary>
        private static void CullJointNodes(GH_Graph graph, bool[] cull)
        {
            // Joints are nodes connected to more than 2 edges
            for (int i = 0; i < cull.Length; ++i)
            {
                if ((graph.Edges.BothWaysCount(i)
                    + graph.Edges.IncomingCount(i)
                    + graph.Edges.OutgoingCount(i)
                    ) > 2)
                {
                    cull[i] = true;
                }
            }
        }
        
        /// <summary>
        /// Counts the node's incident edges that appear in the circuit set, over its incoming,
        /// outgoing and two-way lists, and marks the node at two or more. For example, a corner of
        /// a triangle touches two circuit edges and is marked, while a node hanging off the
        /// triangle by one edge touches none.
        /// </summary>
        private static void CullCircuitNodes(GH_Graph graph, bool[] cull, HashSet<int> circuits)
        {
            for (int i = 0; i < cull.Length; ++i)
            {
                var neighbouringCircuits = 0;
                foreach (var edge in graph.Edges.IncomingEdges(i))
                {
                    if (circuits.Contains(edge))
                    {
                        ++neighbouringCircuits;
                    }
                }
                
                foreach (var edge in graph.Edges.OutgoingEdges(i))
                {
                    if (circuits.Contains(edge))
                    {
                        ++neighbouringCircuits;
                    }
                }
                
                foreach (var edge in graph.Edges.BothWaysEdges(i))
                {
                    if (circuits.Contains(edge))
                    {
                        ++neighbouringCircuits;
                    }
                }

                if (neighbouringCircuits >= 2)
                {
                    cull[i] = true;
                }
            }
        }
        
        /// <summary>
        /// Marks nodes that touch edges but none from the circuit set. A node touching any circuit
        /// edge is kept.
        /// </summary>
        private static void CullSpurNodes(GH_Graph graph, bool[] cull, HashSet<int> circuits)
        {
            for (int i = 0; i < cull.Length; ++i)
            {
                // Don't cull isolated nodes
                if (graph.Edges.TotalCount(i) == 0)
                {
                    continue;
                }

                var neighbouringCircuits = 0;
                foreach (var edge in graph.Edges.IncomingEdges(i))
                {
                    if (circuits.Contains(edge))
                    {
                        ++neighbouringCircuits;
                    }
                }
                
                foreach (var edge in graph.Edges.OutgoingEdges(i))
                {
                    if (circuits.Contains(edge))
                    {
                        ++neighbouringCircuits;
                    }
                }
                
                foreach (var edge in graph.Edges.BothWaysEdges(i))
                {
                    if (circuits.Contains(edge))
                    {
                        ++neighbouringCircuits;
                    }
                }
                
                if (neighbouringCircuits == 0)
                {
                    cull[i] = true;
                }
            }
        }
        
        /// <summary>
        /// Reads each edge's Bidirectional flag; the pattern length equals the edge count.
        /// </summary>
        private static void CullOneWayEdges(GH_Graph graph, bool[] cull)
        {
            // One-way edges are ones which go in only one direction
            for (int i = 0; i < cull.Length; ++i)
            {
                if (!graph.Edges[i].Bidirectional)
                {
                    cull[i] = true;
                }
            }
        }

        private static void CullTwoWayEdges(GH_Graph graph, bool[] cull)
        {
            // Two-way edges are ones which go in both directions
            for (int i = 0; i < cull.Length; ++i)
            {
                if (graph.Edges[i].Bidirectional)
                {
                    cull[i] = true;
                }
            }
        }

        /// <summary>
        /// Two-way edges are never marked. For a one-way edge from A to B, B counts as a dead end
        /// when it has no two-way and no outgoing edge, whatever its incoming count; so A→B is
        /// marked even if B also receives C→B.
        /// </summary>
        private static void CullDeadEndEdges(GH_Graph graph, bool[] cull)
        {
            // Dead end edges are ones where the end node has no outgoing edges (including two-way edges)
            for (int i = 0; i < cull.Length; ++i)
            {
                var edge = graph.Edges[i];
                if (!edge.Bidirectional)
                {
                    if (graph.Edges.BothWaysCount(edge.B) == 0
                        && graph.Edges.OutgoingCount(edge.B) == 0)
                    {
                        cull[i] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the edge when either endpoint has degree 1. For example, a lone edge between two
        /// otherwise unconnected nodes is marked, because both of its ends are tips.
        /// </summary>
        private static void CullTipEdges(GH_Graph graph, bool[] cull)
        {
            // Tip edges are edges that lead to tip nodes
            for (int i = 0; i < cull.Length; ++i)
            {
                var edge = graph.Edges[i];
                if (graph.Edges.BothWaysCount(edge.A)
                    + graph.Edges.OutgoingCount(edge.A)
                    + graph.Edges.IncomingCount(edge.A) == 1)
                {
                    cull[i] = true;
                }
                else if (graph.Edges.BothWaysCount(edge.B)
                         + graph.Edges.OutgoingCount(edge.B)
                         + graph.Edges.IncomingCount(edge.B) == 1)
                {
                    cull[i] = true;
                }
            }
        }
        
        /// <summary>
        /// Marks the edge when either endpoint has degree above 2, so every edge touching a
        /// branching node is removed.
        /// </summary>
        private static void CullJointEdges(GH_Graph graph, bool[] cull)
        {
            // Joint edges are edges that lead to joint nodes
            for (int i = 0; i < cull.Length; ++i)
            {
                var edge = graph.Edges[i];
                if (graph.Edges.BothWaysCount(edge.A)
                          + graph.Edges.OutgoingCount(edge.A)
                          + graph.Edges.IncomingCount(edge.A) > 2)
                {
                    cull[i] = true;
                }
                else if (graph.Edges.BothWaysCount(edge.B)
                              + graph.Edges.OutgoingCount(edge.B)
                              + graph.Edges.IncomingCount(edge.B) > 2)
                {
                    cull[i] = true;
                }
            }
        }
        
        /// <summary>
        /// Marks exactly the edges in the circuit set that Process computed for this graph.
        /// </summary>
        private static void CullCircuitEdges(GH_Graph graph, bool[] cull, HashSet<int> circuits)
        {
            for (int i = 0; i < cull.Length; ++i)
            {
                if (circuits.Contains(i))
                {
                    cull[i] = true;
                }
            }
        }
        
        /// <summary>
        /// The complement of CullCircuitEdges: marks each edge index not found on any cycle.
        /// </summary>
        private static void CullSpurEdges(GH_Graph graph, bool[] cull, HashSet<int> circuits)
        {
            for (int i = 0; i < cull.Length; ++i)
            {
                if (!circuits.Contains(i))
                {
                    cull[i] = true;
                }
            }
        }
    }
}
