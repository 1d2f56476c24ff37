/*
 * Declares the actions a graph can undergo and the ways new metadata can meet existing metadata.
 * GraphAction members run in steps of ten from 10 to 200. Most come in node and edge pairs that
 * select by the tip, joint, spur and circuit classes that Property counts. GraphMetaOverwrite
 * starts at 0, so Full is the value an unset field holds.
 */
#region Usings

using Grasshopper2.UI;

#endregion

namespace VectorComponents.Graphs
{
    public enum GraphAction
    {
        [UiName("Wipe Node Meta")]
        [UiInfo("Remove all meta data assigned to graph nodes.")]
        [UiTint("Red8")]
        WipeNodeAttributes = 10,

        [UiName("Wipe Edge Meta")]
        [UiInfo("Remove all meta data assigned to graph edges.")]
        [UiTint("Red7")]
        WipeEdgeAttributes = 20,

        [UiName("Make One-Way")]
        [UiInfo("Convert all two-way edges to one-way edges.")]
        [UiTint("Orange8")]
        MakeOneWay = 30,

        [UiName("Make Two-Way")]
        [UiInfo("Convert all one-way edges to two-way edges.")]
        [UiTint("Orange7")]
        MakeTwoWay = 40,

        [UiName("Flip Edges")]
        [UiInfo("Flip the direction of all edges.")]
        [UiTint("Orange6")]
        FlipEdges = 50,

        /// <summary>
        /// Every edge is one-way or two-way, so these two removals split the edges between them,
        /// and applying both targets all edges.
        /// </summary>
        [UiName("Remove One-Way")]
        [UiInfo("Remove all one-way edges.")]
        [UiTint("Yellow9")]
        RemoveOneWayEdges = 60,

        [UiName("Remove Two-Way")]
        [UiInfo("Remove all two-way edges.")]
        [UiTint("Yellow8")]
        RemoveTwoWayEdges = 70,

        [UiName("Remove Isolated Nodes")]
        [UiInfo("Remove all isolated nodes.")]
        [UiTint("Lime9")]
        RemoveIsolatedNodes = 80,

        /// <summary>
        /// For a path A-B-C, A and C are tip nodes. Remove Tip Nodes targets A and C, while Remove
        /// Tip Edges targets both edges, because each touches a tip node.
        /// </summary>
        [UiName("Remove Tip Nodes")]
        [UiInfo("Remove all tip nodes. I.e. all nodes with only a single edge.")]
        [UiTint("Lime8")]
        RemoveTipNodes = 90,

        [UiName("Remove Tip Edges")]
        [UiInfo("Remove all tip edges. I.e. all edges that connect to at least one tip node.")]
        [UiTint("Lime7")]
        RemoveTipEdges = 100,

        [UiName("Remove Joint Nodes")]
        [UiInfo("Remove all joint nodes. I.e. all nodes connected with at least three edges.")]
        [UiTint("Lime6")]
        RemoveJointNodes = 110,

        [UiName("Remove Joint Edges")]
        [UiInfo("Remove all joint edges. I.e. all edges that connect to at least one joint node.")]
        [UiTint("Lime5")]
        RemoveJointEdges = 120,

        [UiName("Remove Spur Nodes")]
        [UiInfo("Remove all spur nodes. I.e. all connected nodes which are not part of any circuit. Isolated nodes are kept.")]
        [UiTint("Cyan9")]
        RemoveSpurNodes = 130,

        [UiName("Remove Spur Edges")]
        [UiInfo("Remove all spur edges. I.e. all edges which are not part of any circuit.")]
        [UiTint("Cyan8")]
        RemoveSpurEdges = 140,

        [UiName("Remove Circuit Nodes")]
        [UiInfo("Remove all circuit nodes. I.e. all nodes which are part of at least one circuit.")]
        [UiTint("Cyan7")]
        RemoveCircuitNodes = 150,

        [UiName("Remove Circuit Edges")]
        [UiInfo("Remove all circuit edges. I.e. all edges which are part of at least one circuit.")]
        [UiTint("Cyan6")]
        RemoveCircuitEdges = 160,

        [UiName("Remove Source Nodes")]
        [UiInfo("Remove all source nodes. I.e. all nodes which can be left but not entered.")]
        [UiTint("Blue8")]
        RemoveSourceNodes = 170,

        [UiName("Remove Sink Nodes")]
        [UiInfo("Remove all sink nodes. I.e. all nodes which can be entered but not left.")]
        [UiTint("Blue7")]
        RemoveSinkNodes = 180,

        [UiName("Remove Cul-de-sac Nodes")]
        [UiInfo("Remove all cul-de-sac nodes. I.e. all nodes connected by only a single two-way edge.")]
        [UiTint("Blue6")]
        RemoveCulDeSacNodes = 190,

        /// <summary>
        /// A dead-end edge is one-way by definition, so the edges this removes are a subset of
        /// those Remove One-Way removes.
        /// </summary>
        [UiName("Remove Dead-end Edges")]
        [UiInfo("Remove all dead-end edges. I.e. all one-way edges which lead into a sink.")]
        [UiTint("Blue5")]
        RemoveDeadEndEdges = 200
    }

    /// <summary>
    /// Take existing {A:1, B:2} and provided {B:3, C:4}, where only B collides. Full gives {B:3,
    /// C:4}, Hard gives {A:1, B:3, C:4} and Soft gives {A:1, B:2, C:4}.
    /// </summary>
    public enum GraphMetaOverwrite
    {
        [UiInfo("Fully replace all metadata with the provided data.")]
        [UiTint("Red7")]
        Full = 0,

        [UiInfo("Overwrite existing metadata with the provided data in case of a collision.")]
        [UiTint("Orange7")]
        Hard = 1,

        [UiInfo("Keep existing metadata in case of a collision.")]
        [UiTint("Yellow8")]
        Soft = 2
    }
}
