/*
 * Drives a cluster component's canvas behaviour: a double-click in the central box opens the inner
 * document for editing, and hovering there shows a tooltip with a generated description and a live
 * drawing of the inner object graph. ShowTooltipAt builds a TooltipData snapshot and keeps it in
 * _data, and TooltipDetails supplies DrawTooltipDetails as the drawing hook that ShowTooltipAt
 * passes to Frame.Show. TooltipData turns the inner document's connectivity into a forest of
 * ObjectNode roots, works out layers and sizes, and lays out node positions whenever GraphFrame
 * changes. The entanglement count is filled in by a background task while the tooltip keeps
 * redrawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Components.Standard
{
    /// <summary>
    /// The Graph* constants are pixel sizes shared by the layout in TooltipData and the drawing in
    /// ObjectNode.
    /// </summary>
    public sealed class ClusterAttributes : ComponentAttributes
    {
        /// <summary>
        /// Snapshot from the last hover over the central box; DrawTooltipDetails uses it only while
        /// its Document still matches the cluster's inner document.
        /// </summary>
        private TooltipData? _data;
        private const int GraphBar = 16;
        private const int GraphPadding = 4;
        private const int GraphIconRadius = 12;
        private const int GraphIconSize = 24;
        private const int GraphIdealIconSpacing = 8;
        private const int GraphArrowWidth = 20;

        public ClusterAttributes(Cluster owner)
          : base(owner) => Responder.MouseDoubleClickHook += MouseDoubleClickHook;

        /// <summary>
        /// Open the cluster's inner graph for editing.
        /// </summary>
        private Response MouseDoubleClickHook(ResponseMouseArgs args)
        {
            // Only double-clicks inside the central box count; a click elsewhere, a non-cluster
            // owner or a false result from EditInnerDocument falls through to Ignored.
            if (CentralBox.Contains(args.ContentLocation))
            {
                if (Owner is Cluster cluster)
                    if (cluster.EditInnerDocument())
                        return Response.Handled;
            }

            return Response.Ignored;
        }

        public override bool ShowTooltipAt(global::Eto.Drawing.PointF point)
        {
            if (Owner is Cluster cluster)
            {
                // Cleared on each call, so a hover outside the central box leaves no old snapshot
                // for the drawing callback.
                _data = null;

                if (CentralBox.Contains(point))
                {
                    var data = new TooltipData(cluster);
                    _data = data;

                    DefaultTooltipContent(point, out var icon, out string title, out string description, out object? hook, out bool pinning, out bool altkey);
                    // The default description wins, and a generated one is built only when it is
                    // blank. Looping clusters list iteration count and cyclicality from the
                    // solution state's custom data, with "unknown" for anything missing.
                    if (string.IsNullOrWhiteSpace(description))
                    {
                        var buf = new StringBuilder();
                        if (cluster.LoopSolution)
                        {
                            buf.AppendLine($"A collection of components running as a looping process.");
                            var sol = cluster.State?.Data;
                            if (sol is null)
                            {
                                buf.AppendLine($"Loop Iterations: unknown");
                                buf.AppendLine($"Loop Cyclicality: unknown");
                            }
                            else
                            {
                                if (sol.CustomData.Get("LoopIterations", out int iters))
                                    buf.AppendLine($"Loop Iterations: {iters}");
                                else
                                    buf.AppendLine($"Loop Iterations: unknown");

                                if (sol.CustomData.Get("LoopCyclical", out bool cyclical))
                                    buf.AppendLine($"Loop Cyclicality: " + (cyclical ? "Yes" : "No"));
                                else
                                    buf.AppendLine($"Loop Cyclicality: unknown");
                            }
                        }
                        else
                            buf.Append($"A collection of objects acting as a single component.");

                        description = buf.ToString();
                    }

                    // A graphical tooltip is used only when the default content supplied a drawing
                    // hook, which TooltipDetails does for the central box. The height fits one to
                    // eight icon rows plus one more icon size: GraphHeight 3 gives rows of 24·3 +
                    // 2·8 = 88 and a size of 300 × 112.
                    if (hook is Action<Context, Rectangle> callback)
                    {
                        int iconRows = data.GraphHeight.Clip(1, 8);
                        int iconRowsTotalHeight = GraphIconSize * iconRows + (iconRows - 1) * GraphIdealIconSpacing;
                        var size = new global::Eto.Drawing.Size(300, GraphIconSize + iconRowsTotalHeight);
                        Frame.Show(icon, title, description, callback, size, pinning, altkey);
                    }
                    else
                        Frame.Show(icon, title, description, pinning, altkey);

                    // Returning true here skips the base tooltip.
                    return true;
                }
            }

            return base.ShowTooltipAt(point);
        }

        protected override object? TooltipDetails(global::Eto.Drawing.PointF point, Doc.ObjectSolutionState state)
        {
            if (CentralBox.Contains(point))
            {
                return new Action<Context, Rectangle>(DrawTooltipDetails);
            }

            return base.TooltipDetails(point, state);
        }

        private void DrawTooltipDetails(Context context, Rectangle rectangle)
        {
            var back = OsColours.WindowBackground;
            context.Graphics.Clear(back);

            // A cluster with no inner document draws a text placeholder instead of a graph.
            if (Owner is not Cluster cluster || cluster.InnerDocument is not Doc.Document doc)
            {
                context.Graphics.DrawTextInFrame(
                  font: Eto.Drawing.StandardFonts.Sans(),
                  colour: back.Contrast(0.8f),
                  text: "Empty Cluster",
                  frame: rectangle,
                  horizontal: global::Eto.Forms.TextAlignment.Center);
                return;
            }

            // TooltipData cache
            var data = _data;
            // A snapshot built for a different inner document is not used.
            if (data?.Document != doc)
                data = null;

            if (data is null)
            {
                context.Graphics.DrawTextInFrame(
                    font: Eto.Drawing.StandardFonts.Mono(FontSize.Normal, FontStyle.Italic),
                    colour: back.Contrast(0.8f),
                    text: "No data available…",
                    frame: rectangle,
                    horizontal: global::Eto.Forms.TextAlignment.Center);
                return;
            }

            // The top GraphBar (16) pixels hold the entanglement label, and the rest holds the
            // graph.
            rectangle.SplitVertical(rectangle.Top + GraphBar,
                                    out var labelRectangle,
                                    out var graphRectangle);

            if (labelRectangle.Height > default(int))
            {
                var fn = Eto.Drawing.StandardFonts.Mono(FontSize.Normal, FontStyle.Italic);
                var text = string.Empty;
                var entanglement = data.Entanglement;

                // Entanglement encodes progress: 0 before the first result, -n after n clusters
                // have been enumerated (shown as n - 1 found), and the positive total once
                // enumeration ends, where 1 means unique.
                if (entanglement == 0)
                    text = "Still counting entanglements…";
                else if (entanglement == -1)
                    text = "Found no entanglements so far…";
                else if (entanglement < -1)
                    text = $"Found {-entanglement - 1} entanglement(s) so far…";
                else if (entanglement == 1)
                    text = "No entanglements. This cluster is unique.";
                else if (entanglement == 2)
                    text = "This cluster appears twice in this file.";
                else if (entanglement > 2)
                    text = $"This cluster appears {entanglement} times in this file.";

                context.Graphics.DrawTextInFrame(
                    font: fn, colour: back.Contrast(0.8f).WithA(0.5f),
                    text: text, frame: labelRectangle, horizontal: global::Eto.Forms.TextAlignment.Center);

                // While the count is not final, the tooltip is invalidated so it redraws and picks
                // up the background task's progress.
                if (entanglement <= 0)
                    context.Invalidate();
            }

            if (graphRectangle.Height > default(int))
            {
                var xShift = default(float);
                data.GraphFrame = graphRectangle;

                // Setting GraphFrame re-lays out nodes only when the rectangle changed. If the
                // laid-out bounds are wider than the frame, the graph pans: sin² keeps t in [0,
                // 1], so xShift swings between 0 and widthDelta (widthDelta 40 at t 0.5 gives 20
                // pixels), and Invalidate keeps the animation running.
                int widthDelta = data.GraphBounds.Width - data.GraphFrame.Width;
                if (widthDelta > 0)
                {
                    double t = DateTime.UtcNow.MinuteFactor() * 2.0 * (2.0 * Math.PI);
                    t = Math.Pow(Math.Sin(t), 2.0);
                    xShift = (float)(widthDelta * t);
                    context.Invalidate();
                }

                using (context.Graphics.SaveTransformState())
                {
                    if (xShift != default)
                        context.Graphics.TranslateTransform(-xShift, default);

                    // Wires are drawn before icons so each icon's filled box covers the wire ends
                    // under it; both passes start at the roots and recurse through primary
                    // children.
                    using (var wirePen = new global::Eto.Drawing.Pen(back.Contrast(0.25f), 2.0f))
                        foreach (var objNode in data.Graph)
                            objNode.DrawWires(context, wirePen);

                    foreach (var objNodeI in data.Graph)
                        objNodeI.DrawIcons(context, back, (id) => doc.Objects.Find(id).Icon);
                }
            }
        }



        #region Graphical Tooltip
        /// <summary>
        /// Snapshot of a cluster's inner graph, built once per hover: root nodes, the graph's size
        /// in layers and rows, the entanglement count, and the layout for the last GraphFrame.
        /// </summary>
        private sealed class TooltipData
        {
            private global::Eto.Drawing.Rectangle _rectangle;

            public TooltipData(Cluster cluster)
            {
                Document = cluster.InnerDocument;
                // Without an inner document the graph is empty, both sizes are 1, and entanglement
                // is final at 1, so no counting task starts.
                if (Document is null)
                {
                    Graph = Array.Empty<ObjectNode>();
                    GraphWidth = 1;
                    GraphHeight = 1;
                    Entanglement = 1;
                    return;
                }

                Graph = CreateGraph(Document);
                GraphWidth = ComputeGraphWidth(Graph);
                GraphHeight = ComputeGraphHeight(Graph, GraphWidth);

                // 0 marks the count as pending; enumeration runs on a thread-pool task, so the
                // constructor returns without waiting for it.
                Entanglement = 0;
                Task.Run(() => CountEntanglements(cluster));
            }

            /// <summary>
            /// Publishes -n after each enumerated cluster so the label can show progress, then the
            /// positive total when done.
            /// </summary>
            private void CountEntanglements(Cluster cluster)
            {
                int num = 0;
                foreach (var other in cluster.EntangledClusters)
                {
                    num++;
                    Entanglement = -num;
                }

                Entanglement = num;
            }

            /// <summary>
            /// Makes a node for every object in the connectivity graph with relays removed and
            /// links each node to the nodes whose ids appear in its In list. It then keeps only
            /// parentless nodes; the rest stay reachable through Children.
            /// </summary>
            private static ObjectNode[] CreateGraph(Doc.Document doc)
            {
                var interacts = doc.Objects.Connectivity.WithoutRelays(false, true, false);
                var nodes = new List<ObjectNode>();
                foreach (var obj in interacts.ObjectNodes)
                    nodes.Add(new ObjectNode(obj));

                // Establish connectivity
                for (int i = 0; i < nodes.Count; i++)
                    foreach (var inputID in nodes[i].Object.In)
                        for (int j = 0; j < nodes.Count; j++)
                            if (nodes[j].Object.Id == inputID)
                                ObjectNode.Relate(nodes[j], nodes[i]);

                // Keep only roots in left column of graph
                for (int i = nodes.Count - 1; i >= 0; i--)
                    if (nodes[i].Parents.Count > 0)
                        nodes.RemoveAt(i);

                return nodes.ToArray();
            }

            /// <summary>
            /// Width is the deepest layer plus one: a chain A → B → C has layers 0, 1, 2 and width
            /// 3.
            /// </summary>
            private static int ComputeGraphWidth(ObjectNode[] nodes)
            {
                int maxIndex = 0;
                foreach (var node in nodes)
                    node.MaximumLayer(ref maxIndex);

                return maxIndex + 1;
            }

            /// <summary>
            /// Height is the largest number of visits to one layer. The walk follows every child
            /// link, so a node reached from two parents is counted twice.
            /// </summary>
            private static int ComputeGraphHeight(ObjectNode[] nodes, int width)
            {
                int[] table = new int[width];

                void AddToTable(ObjectNode n)
                {
                    table[n.Layer]++;
                    foreach (var child in n.Children)
                        AddToTable(child);
                }

                foreach (var node in nodes)
                    AddToTable(node);

                return table.Max();
            }



            public Doc.Document? Document { get; }
            public ObjectNode[] Graph { get; }
            public int GraphWidth { get; }
            public int GraphHeight { get; }
            /// <summary>
            /// Written by the background task and read by the drawing code.
            /// </summary>
            public int Entanglement { get; private set; }

            public global::Eto.Drawing.Rectangle GraphFrame
            {
                get => _rectangle;
                set
                {
                    // Layout runs only on change, so repeated paints with the same rectangle reuse
                    // the positions.
                    if (value != _rectangle)
                    {
                        _rectangle = value;
                        LayoutNodes();
                    }
                }
            }

            public global::Eto.Drawing.Rectangle GraphBounds
            {
                get;
                private set;
            }

            /// <summary>
            /// GraphBounds starts as the frame and stays that way for an empty graph.
            /// </summary>
            private void LayoutNodes()
            {
                GraphBounds = GraphFrame;
                if (Graph.IsNullOrEmpty())
                    return;

                var inner = GraphFrame.AdjustSides(-GraphBar);

                // Each layer needs an icon plus an arrow gap: GraphWidth 3 needs 3·24 + 2·20 = 112
                // pixels. A narrower inner area is widened, which makes GraphBounds wider than the
                // frame and makes the drawing pan.
                int innerRequirement = GraphWidth * GraphIconSize + (GraphWidth - 1) * GraphArrowWidth;
                if (innerRequirement > inner.Width)
                    inner.Width = innerRequirement;

                // Establish ideal Y positions in left column of graph
                for (int i = 0; i < Graph.Length; i++)
                {
                    var node = Graph[i];
                    node.X = inner.X;
                    // Roots sit in the left column, with Y spread evenly over inner's height
                    // (three roots over height 100 get offsets 0, 50, 100); a single root is
                    // centred. LayoutX then puts other nodes at frame X + round(layer /
                    // (GraphWidth - 1) · inner.Width), so layer 1 of 3 over width 200 lands 100
                    // pixels in. It is only called for layer > 0, so the divisor is at least 1.
                    node.Y = Graph.Length > 1
                        ? inner.Y + (int)(inner.Height * i / (Graph.Length - 1.0f))
                        : inner.Y + inner.Height / 2;
                }

                // Propagate X layout through remainder of graph
                foreach (var node in Graph)
                    node.LayoutX(layer => _rectangle.X + (int)Math.Round(((float)layer / (GraphWidth - 1)) * inner.Width), true);

                // Create layer tables
                var table = new List<ObjectNode>[GraphWidth];
                // One list per layer, filled by AppendToTable along primary-children paths.
                for (int i = 0; i < table.Length; i++)
                    table[i] = new List<ObjectNode>();

                // Add every node to the node layer table
                foreach (var node in Graph)
                    node.AppendToTable(table);

                // Ensure each layer has enough vertical space
                for (int i = 0; i < table.Length; i++)
                {
                    var x = table[i];
                    // Within each layer, nodes are sorted by Y and spaced at least one icon size
                    // apart: pushed up from the bottom, the top one clamped to 0, then pushed
                    // down. Ys 10, 20 become -4, 20, then 0, 20, then 0, 24; Ys 50, 60, 65 become
                    // 17, 41, 65.
                    if (x.Count <= 1)
                        continue;

                    x.Sort((a, b) => a.Y.CompareTo(b.Y));

                    // Cascade Y positions up if there are any overlapping elements
                    for (int j = x.Count - 2; j >= 0; j--)
                        x[j].Y = Math.Min(x[j].Y, x[j + 1].Y - GraphIconSize);

                    // Fix edge cases and other corrections
                    x[0].Y = Math.Max(x[0].Y, 0);

                    // Pull any "lost" Y items up to ensure there is a minimum icon gap
                    for (int j = 1; j < x.Count; j++)
                        x[j].Y = Math.Max(x[j].Y, x[j - 1].Y + GraphIconSize);

                    FloatingPointExtensionMethods.ArrayTo(0f, 1f, table[i].Count);
                }

                // The bounds take back the GraphBar margin and include any widening of inner.
                GraphBounds = inner.AdjustSides(GraphBar);
            }
        }

        /// <summary>
        /// One object in the inner graph, linked both ways; X and Y are the icon centre in tooltip
        /// pixels, and -1000 marks a node not yet placed.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
        private sealed class ObjectNode
        {
            public readonly Doc.ConnectiveObject Object;
            public readonly List<ObjectNode> Parents;
            public readonly List<ObjectNode> Children;

            public static void Relate(ObjectNode parent, ObjectNode child)
            {
                parent.Children.Add(child);
                child.Parents.Add(parent);
                // Resets the child's cached layer, since a new parent can change its depth.
                child._layer = -1;
            }



            public ObjectNode(Doc.ConnectiveObject obj)
            {
                Object = obj;
                Parents = new List<ObjectNode>();
                Children = new List<ObjectNode>();

                X = -1000;
                Y = -1000;
            }

            /// <summary>
            /// Primary output wires are those that have originate from the first
            /// of multiple possible inputs. This uses the order that objects
            /// appear in this.In.
            /// </summary>
            private IEnumerable<ObjectNode> PrimaryChildren
            {
                get
                {
                    foreach (var child in Children)
                    {
                        if (this == child.Parents[0])
                            yield return child;
                    }
                }
            }

            /// <summary>
            /// Longest path from a root: 0 with no parents, otherwise one more than the deepest
            /// parent, so parents at layers 0 and 2 give layer 3. It is computed lazily and cached
            /// in _layer, where -1 means not yet computed.
            /// </summary>
            public int Layer
            {
                get
                {
                    int num = _layer;
                    if (num < 0)
                    {
                        if (Parents.Count == 0)
                        {
                            num = 0;
                        }
                        else
                        {
                            num = 1;
                            foreach (var parent in Parents)
                                num = Math.Max(num, parent.Layer + 1);
                        }

                        _layer = num;
                    }

                    return num;
                }
            }

            private int _layer = -1;

            internal string DebuggerDisplay => Object.Description;

            /// <summary>
            /// Walks every child link and raises layerIndex to the deepest layer found.
            /// </summary>
            public void MaximumLayer(ref int layerIndex)
            {
                layerIndex = Math.Max(layerIndex, Layer);
                foreach (var child in Children)
                    child.MaximumLayer(ref layerIndex);
            }

            public int X { get; set; }
            public int Y { get; set; }
            /// <summary>
            /// A GraphIconSize square centred on (X, Y).
            /// </summary>
            public global::Eto.Drawing.Rectangle Box => new global::Eto.Drawing.Rectangle(X - GraphIconRadius, Y - GraphIconRadius, GraphIconSize, GraphIconSize);

            public void LayoutX(Func<int, int> layerToX, bool recurse)
            {
                // Only unplaced non-root nodes are positioned: Y is the mean of the parents' Y
                // (parents at 20 and 60 give 40), and an unplaced parent is laid out first without
                // recursion. Recursion follows primary children only, so a node with several
                // parents is reached through its first parent.
                if (X < 0 && Layer > 0)
                {
                    int yAccumulator = 0;
                    foreach (var parent in Parents)
                    {
                        int ypos = parent.Y;
                        if (ypos < 0)
                        {
                            parent.LayoutX(layerToX, false);
                            ypos = parent.Y;
                        }

                        yAccumulator += ypos;
                    }

                    X = layerToX(Layer);
                    Y = (int)((float)yAccumulator / Parents.Count);
                }

                if (recurse)
                {
                    foreach (var child in PrimaryChildren)
                        child.LayoutX(layerToX, true);
                }
            }


            public void AppendToTable(List<ObjectNode>[] table)
            {
                table[Layer].Add(this);
                foreach (var child in PrimaryChildren)
                    child.AppendToTable(table);
            }

            /// <summary>
            /// Draws one arrow from each parent's centre to the nearest point on this node's box,
            /// then recurses through primary children so each node's incoming wires are drawn once.
            /// </summary>
            public void DrawWires(Context context, global::Eto.Drawing.Pen wirePen)
            {
                for (int i = 0; i < Parents.Count; i++)
                {
                    var parentPoint = new global::Eto.Drawing.Point(Parents[i].X, Parents[i].Y);

                    var thisPoint = Box.ClosestPointOn(parentPoint);
                    var line = new LineF(parentPoint, thisPoint);

                    // length is the horizontal span, so the trim offsets are measured along x:
                    // over 80 pixels the arrow runs from 0.2 to 0.95 of the way, leaving 16 pixels
                    // after the parent's centre and 4 before the box.
                    float length = line.End.X - line.Start.X;
                    float percent = 1.0f / length;

                    line = new LineF(line.PointAt(16 * percent),
                                     line.PointAt(1.0f - 4 * percent));

                    context.Graphics.DrawArrow(wirePen, line, 5f);
                }

                foreach (var child in PrimaryChildren)
                    child.DrawWires(context, wirePen);
            }

            public void DrawIcons(Context context, global::Eto.Drawing.Color back, Func<Guid, IIcon?> resolveIcon)
            {
                // A "??" disc stands in when no icon is resolved. The box is filled with the
                // background first so the icon hides the wires beneath it.
                var icon = resolveIcon(Object.Id) ?? StandardIcons.LetterDisc("??");
                context.Graphics.FillRectangle(back, Box);
                icon.Draw(new IconContext(context, Box, back));

                foreach (var child in PrimaryChildren)
                    if (this == child.Parents[0])
                        child.DrawIcons(context, back, resolveIcon);
            }
        }
        #endregion
    }
}
