/*
 * Declares two choice lists for graph analysis. Property names single values taken over a whole
 * graph, and Metric names values taken per node or per edge. Property members sit in numbered
 * bands: node counts from 10, edge counts from 30, lengths from 50 and disjointness from 70.
 * Results are mixed in kind: most members give counts or lengths, but Disjoint gives a yes-or-no
 * answer.
 */
#region Usings

using Grasshopper2.UI;

#endregion

namespace VectorComponents.Graphs
{
    [UiName("Graph Property")]
    public enum Property
    {
        [UiName("Total Nodes")]
        [UiInfo("Total number of nodes in the graph.")]
        [UiTint("Blue 2")]
        NodeCount = 10,

        /// <summary>
        /// By their descriptions, isolated, tip, chain and joint nodes have 0, 1, 2 and more than 2
        /// edges, so each node falls in exactly one group and the four counts sum to NodeCount. For
        /// valences 0, 1, 1, 2 and 3 the counts are 1, 2, 1 and 1 out of 5.
        /// </summary>
        [UiName("Isolated Nodes")]
        [UiInfo("Number of isolated nodes, i.e. nodes without any edges.")]
        [UiTint("Blue 3")]
        NodeCountIsolated = 11,

        [UiName("Tip Nodes")]
        [UiInfo("Number of tip nodes, i.e. nodes with exactly one edge.")]
        [UiTint("Blue 4")]
        NodeCountTip = 12,

        [UiName("Chain Nodes")]
        [UiInfo("Number of chain nodes, i.e. nodes with exactly two edges.")]
        [UiTint("Blue 5")]
        NodeCountChain = 13,

        [UiName("Joint Nodes")]
        [UiInfo("Number of joint nodes, i.e. nodes with more than two edges.")]
        [UiTint("Blue 6")]
        NodeCountJoint = 14,

        /// <summary>
        /// Source, sink and transit follow edge direction, not edge count, so a node whose only
        /// edge is an outgoing one-way edge is both a tip node and a source node.
        /// </summary>
        [UiName("Source Nodes")]
        [UiInfo("Number of source nodes, i.e. nodes which can be left but not entered.")]
        [UiTint("Cyan 3")]
        NodeCountSource = 15,

        [UiName("Sink Nodes")]
        [UiInfo("Number of sink nodes, i.e. nodes which can be entered but not left.")]
        [UiTint("Cyan 4")]
        NodeCountSink = 16,

        /// <summary>
        /// Spur and circuit cover connected nodes only, and an isolated node has no edge to lie on
        /// a circuit. Spur plus circuit therefore equals NodeCount minus NodeCountIsolated.
        /// </summary>
        [UiName("Spur Nodes")]
        [UiInfo("Number of spur nodes, i.e. connected nodes not part of any circuit.")]
        [UiTint("Cyan 5")]
        NodeCountSpur = 17,

        [UiName("Circuit Nodes")]
        [UiInfo("Number of circuit nodes, i.e. nodes part of at least one circuit.")]
        [UiTint("Cyan 6")]
        NodeCountCircuit = 18,

        [UiName("Minimum Valence")]
        [UiInfo("Number of edges connecting the loneliest node.")]
        [UiTint("Cyan 7")]
        NodeValenceMin = 19,

        [UiName("Maximum Valence")]
        [UiInfo("Number of edges connecting the busiest node.")]
        [UiTint("Cyan 8")]
        NodeValenceMax = 20,

        [UiName("Transit Nodes")]
        [UiInfo("Number of transit nodes, i.e. nodes which can be both entered and left.")]
        [UiTint("Cyan 9")]
        NodeCountTransit = 21,

        /// <summary>
        /// A cul-de-sac node is a tip node whose single edge is two-way, so it is also a transit
        /// node. A tip node on a one-way edge is a source or a sink instead.
        /// </summary>
        [UiName("Cul-de-sac Nodes")]
        [UiInfo("Number of cul-de-sac nodes, i.e. nodes connected by only a single two-way edge.")]
        [UiTint("Grape 4")]
        NodeCountCulDeSac = 22,

        [UiName("Total Edges")]
        [UiInfo("Total number of edges in the graph.")]
        [UiTint("Teal 3")]
        EdgeCount = 30,

        [UiName("One-Way Edges")]
        [UiInfo("Number of one-way edges in the graph.")]
        [UiTint("Teal 4")]
        EdgeCountOneWay = 31,

        [UiName("Two-Way Edges")]
        [UiInfo("Number of two-way edges in the graph.")]
        [UiTint("Teal 5")]
        EdgeCountTwoWay = 32,

        [UiName("Dead-end Edges")]
        [UiInfo("Number of dead-end edges, i.e. one-way edges which lead into a sink.")]
        [UiTint("Teal 9")]
        EdgeCountDeadEnd = 33,

        /// <summary>
        /// Spur and circuit edges sit at 38 and 39, leaving 34 to 37 free. An edge is either in a
        /// circuit or not, so these two counts add up to EdgeCount.
        /// </summary>
        [UiName("Spur Edges")]
        [UiInfo("Number of spur edges, i.e. edges not part of any circuit.")]
        [UiTint("Teal 6")]
        EdgeCountSpur = 38,

        [UiName("Circuit Edges")]
        [UiInfo("Number of circuit edges, i.e. edges part of at least one circuit.")]
        [UiTint("Teal 7")]
        EdgeCountCircuit = 39,

        /// <summary>
        /// The lengths follow the edge counts: one-way plus two-way length gives EdgeLength, and so
        /// does spur plus circuit length.
        /// </summary>
        [UiName("Total Length")]
        [UiInfo("Total length of all edges.")]
        [UiTint("Lime 3")]
        EdgeLength = 50,

        [UiName("One-Way Length")]
        [UiInfo("Length of all one-way edges.")]
        [UiTint("Lime 4")]
        EdgeLengthOneWay = 51,

        [UiName("Two-Way Length")]
        [UiInfo("Length of all two-way edges.")]
        [UiTint("Lime 5")]
        EdgeLengthTwoWay = 52,

        [UiName("Spur Length")]
        [UiInfo("Length of all spur edges.")]
        [UiTint("Lime 6")]
        EdgeLengthSpur = 53,

        [UiName("Circuit Length")]
        [UiInfo("Length of all circuit edges.")]
        [UiTint("Lime 7")]
        EdgeLengthCircuit = 54,

        [UiName("Shortest Edge")]
        [UiInfo("Length of shortest edge in the graph.")]
        [UiTint("Lime 8")]
        ShortestEdge = 55,

        [UiName("Longest Edge")]
        [UiInfo("Length of longest edge in the graph.")]
        [UiTint("Lime 9")]
        LongestEdge = 56,

        /// <summary>
        /// Per the two descriptions, Disjoint is true exactly when DisjointCount is at least 2, and
        /// a connected graph gives false and 1.
        /// </summary>
        [UiName("Disjointness")]
        [UiInfo("Disjointness of this graph. If true, the graph consists of at least two disjoint subgraphs.")]
        [UiTint("Red 4")]
        Disjoint = 70,

        [UiName("Disjoint Count")]
        [UiInfo("Number of disjoint subgraphs.")]
        [UiTint("Red 5")]
        DisjointCount = 71
    }

    /// <summary>
    /// Values run 0 to 7 without gaps. Each GroupCount member has its step limit as its value, so
    /// GroupCount2 is 2 for at most two steps. EdgeLength gives one value per edge, and all other
    /// members give one per node.
    /// </summary>
    public enum Metric
    {
        [UiName("Node Valence")]
        [UiInfo("Counts the total number of edges connected to each node.")]
        [UiTint("Blue 4")]
        NodeValence = 0,

        /// <summary>
        /// Neighbours are counted as unique nodes, so two edges between the same pair add 2 to
        /// NodeValence but only 1 here.
        /// </summary>
        [UiName("1-Step Neighbours")]
        [UiInfo("Counts the number of unique nodes reachable from each node in a single step.")]
        [UiTint("Blue 5")]
        GroupCount1 = 1,

        [UiName("2-Step Neighbours")]
        [UiInfo("Counts the number of unique nodes reachable from each node in at most two steps.")]
        [UiTint("Blue 6")]
        GroupCount2 = 2,

        [UiName("3-Step Neighbours")]
        [UiInfo("Counts the number of unique nodes reachable from each node in at most three steps.")]
        [UiTint("Blue 7")]
        GroupCount3 = 3,

        [UiName("Nearest Neighbour")]
        [UiInfo("Measure the distance from each node to its nearest connected neighbour.")]
        [UiTint("Cyan 4")]
        NeighbourNearest = 4,

        [UiName("Average Neighbour")]
        [UiInfo("Measure the average distance from each node to all its connected neighbours.")]
        [UiTint("Cyan 5")]
        NeighbourAverage = 5,

        [UiName("Furthest Neighbour")]
        [UiInfo("Measure the distance from each node to its furthest connected neighbour.")]
        [UiTint("Cyan 6")]
        NeighbourFurthest = 6,

        [UiName("Edge Length")]
        [UiInfo("Measure the length of each edge.")]
        [UiTint("Orange 5")]
        EdgeLength = 7
    }
}
