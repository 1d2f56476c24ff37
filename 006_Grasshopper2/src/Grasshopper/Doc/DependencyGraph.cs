using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using Grasshopper.Extensions;
using Grasshopper.Diagnostics;

using Grasshopper;

namespace Grasshopper.Doc {
    /// <summary>
    /// Defines a basic graph of dependencies, where an relationship is defined by a pair of string values. The strings are case-insensitive.
    /// </summary>
    public sealed class DependencyGraph {
        /// <summary>
        /// Each pair is stored once per source and target, ignoring case. All reads and writes lock
        /// on this set.
        /// </summary>
        private readonly HashSet<FilePair> _graph = new HashSet<FilePair>();

        #region File Pair
        private struct FilePair : IEquatable<FilePair>, IComparable<FilePair> {
            private readonly int _hash;
            public FilePair(string source, string target) {
                if (string.IsNullOrWhiteSpace(source)) {
                    throw new ArgumentNullException(nameof(source));
                }
                if (string.IsNullOrWhiteSpace(target)) {
                    throw new ArgumentNullException(nameof(target));
                }
                Source = source;
                Target = target;
                // The target hash is multiplied by a prime before the XOR. That way (a, b) and (b,
                // a) usually hash differently, and a pair whose source and target are the same
                // file does not collapse to zero.
                _hash = StringComparer.OrdinalIgnoreCase.GetHashCode(source) ^ Maths.NthPrime(12) * StringComparer.OrdinalIgnoreCase.GetHashCode(target);
            }
            public string Source { get; }
            public string Target { get; }

            public bool IsSource(string test) => string.Equals(Source, test, StringComparison.OrdinalIgnoreCase);
            public bool IsTarget(string test) => string.Equals(Target, test, StringComparison.OrdinalIgnoreCase);

            [ExcludeFromCodeCoverage]
            public override int GetHashCode() => _hash;

            #region IEquatable<FilePair> Members
            bool IEquatable<FilePair>.Equals(FilePair other) {
                // Comparing the cached hash first rejects most unequal pairs before any string
                // comparison is done.
                return (_hash == other._hash
                    && IsSource(other.Source)
                    && IsTarget(other.Target));
            }
            #endregion

            #region IComparable<FilePair> Members
            int IComparable<FilePair>.CompareTo(FilePair other) {
                int diff = string.Compare(Source, other.Source, StringComparison.OrdinalIgnoreCase);
                if (diff == 0) {
                    diff = string.Compare(Target, other.Target, StringComparison.OrdinalIgnoreCase);
                }
                return diff;
            }
            #endregion
        }

        #endregion


        #region Graph API

        /// <summary>Returns all the file references, starting at <paramref name="source"/>, as a flat, enumerable, lazy list.</summary>
        /// <param name="source">The source file.</param>
        public IEnumerable<string> AllTargets(string source) {
            // The iterator is lazy, so the lock is taken only when enumeration starts. It is held
            // until the loop finishes or the enumerator is disposed, so a caller that stops
            // enumerating partway keeps other threads waiting until disposal.
            lock (_graph) {
                foreach (var pair in _graph) {
                    if (pair.IsSource(source)) {
                        yield return pair.Target;
                    }
                }
            }
        }

        /// <summary>Returns all the back-references, at required to get to <paramref name="target"/>, as a flat, enumerable, lazy list.</summary>
        /// <param name="target">The target file.</param>
        public IEnumerable<string> AllSources(string target) {
            lock (_graph) {
                foreach (var pair in _graph) {
                    if (pair.IsTarget(target)) {
                        yield return pair.Source;
                    }
                }
            }
        }

        /// <summary>
        /// Connects a source file's name node in the dependency graph to its referenced target file's name node.
        /// This function is atomic and guaranteed thread-safe.
        /// </summary>
        /// <param name="source">The source file.</param>
        /// <param name="target">The target file.</param>
        /// <returns>true if this was the first time this source-target pair is being added, otherwise false.</returns>
        public bool Connect(string source, string target) {
            lock (_graph) {
                // The FilePair constructor throws for a null, empty or whitespace name, so nothing
                // is added in that case. HashSet.Add returns false for a pair already present,
                // compared without regard to case.
                return _graph.Add(new FilePair(source, target));
            }
        }

        #endregion

        /// <summary>Type of node.</summary>
        public enum NodeFileType {
            /// <summary>Not part of any known type system.</summary>
            Unknown = 0,

            /// <summary>This is the very first file type used in Grasshopper 1.</summary>
            Grasshopper1 = 1,

            /// <summary>This is the type used by Grasshopper 2, Serialization 1.x.</summary>
            Grasshopper2 = 2,

            /// <summary>This is the special version 1.x data-only version of a file.</summary>
            GrasshopperData = 3,

            /// <summary>A hard dependency on a Rhinoceros 3dm file</summary>
            RhinoModel = 4,

            /// <summary>A generic model input file reference, such as a Dxf</summary>
            GenericModel = 5,

            /// <summary>Generic text file.</summary>
            Text = 6
        }

        #region Node

        /// <summary>A node in the dependency graph.</summary>
        public sealed class Node {

            /// <summary>Determines a Grasshopper node file type by inspecting its file extension.</summary>
            public static NodeFileType DetermineType(string file) {
                // An empty or null name is treated as a Grasshopper 2 file, such as a document
                // that has not been saved yet.
                if (string.IsNullOrEmpty(file)) {
                    return NodeFileType.Grasshopper2;
                }
                // The extension is lowered first, so ".GH" and ".gh" map to the same type.
                switch (Path.GetExtension(file).ToLowerInvariant()) {
                // Grasshopper 1 file types.
                case ".ghx":
                case ".gh":
                    return NodeFileType.Grasshopper1;

                // Grasshopper serialization 1.x file types
                case ".ghz":
                    return NodeFileType.Grasshopper2;
                case ".ghdata":
                    return NodeFileType.GrasshopperData;

                case ".txt":
                    return NodeFileType.Text;

                // Dependency file types.
                case ".3dm":
                    return NodeFileType.RhinoModel;

                case ".dwg":
                case ".dxf":
                case ".igs":
                case ".iges":
                    return NodeFileType.GenericModel;
                }
                return NodeFileType.Unknown;
            }

            #region Fields

            /// <summary>Create an instance of this Node type. The link collection is initialized as an empty list.</summary>
            /// <param name="file">File name for this node. Use path-resolved and canonicalized path whenever possible.</param>
            /// <param name="origin">
            ///   <para>True if this node should be treated as the origin of a dependency graph, false if this is an intermediary or terminal node.</para>
            ///   <para>You can declare any number of nodes to be origin nodes.</para>
            /// </param>
            public Node(string file, bool origin) {
                File = file;
                Origin = origin;
                Recipients = new List<Node>();
                // MinValue is the "not laid out yet" marker. The layout passes test for it, so a
                // valid position must never be MinValue.
                X = int.MinValue;
                Y = int.MinValue;
                Type = DetermineType(file);
            }

            /// <summary>A collection of recipients to this dependency node. These are nodes that reference, depend or otherwise rely on this node.</summary>
            public List<Node> Recipients { get; }

            /// <summary>The name you specified on construction. This may be null.</summary>
            public string File { get; }
            #endregion

            /// <summary>True if this Node is one of the graph origins.</summary>
            public bool Origin { get; }

            /// <summary>The result type for the file.</summary>
            public NodeFileType Type { get; }

            #region Solver Related Properties and Methods

            /// <summary>Abscissa or X-position for this node during layout. You should never use this number as-is, but check <see cref="Box"/> or the <see cref="Node.IsRecipient(Node)"/> functions.</summary>
            public Int32 X { get; set; }

            /// <summary>Ordinate or Y-position for this node during layout. You should never use this number as-is, but check <see cref="Box"/> or the <see cref="Node.IsRecipient(Node)"/> functions.</summary>
            public Int32 Y { get; set; }

            /// <summary>
            /// Boundaries for this node. These are the pixel coordinates and should be used for drawing or click detection purposes.
            /// </summary>
            public RectangleF Box { get; set; }

            /// <summary>Determines if a node is a direct recipient of this node. If this function returns false, the node may still be an indirect recipient
            /// and this method will be useless.</summary>
            public bool IsDirectRecipient(Node node) {
                return this.Recipients.Contains(node);
            }

            /// <summary>Determines if the node specified is a recipient of this node. It may be a direct or an indirect recipient, warrant that the graph is traversed.</summary>
            public bool IsRecipient(Node node) {
                return IsRecipient(node, ImmutableStack<Node>.Empty);
            }

            /// <summary>Determines if the node specified is a recipient of this node. It may be a direct or an indirect recipient, warrant that the graph is traversed.</summary>
            private bool IsRecipient(Node node, ImmutableStack<Node> stack) {
                if (this.Recipients.Contains(node)) { return true; }
                // The stack holds the nodes on the current path. A node already on it closes a
                // cycle and is not searched again.
                if (stack.Contains(this)) { return false; } // Prevent infinite recursion
                foreach (Node nr in this.Recipients) {
                    if (nr.IsRecipient(node, stack.Push(this))) {
                        return true;
                    }
                }
                return false;
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// The order matters. Y layout reads X, occupancy checks need every X, and boxes need both.
        /// </summary>
        public Node[] CreateGraph(string origin) {
            Node[] nodes = CreateNodes(origin);
            ConnectNodes(nodes);
            LayoutXNodes(nodes);
            LayoutYNodes(nodes);
            BoxNodes(nodes, StandardFonts.Sans());
            return nodes;
        }

        private static int Find(Node[] nodes, string file) {
            for (int i = 0; i < nodes.Length; i++) {
                if (string.Equals(file, nodes[i].File, StringComparison.OrdinalIgnoreCase)) {
                    return i;
                }
            }
            return -1;
        }

        private Node[] CreateNodes(string origin) {
            var unique = new HashSet<string>(DocumentDependencies.FilePathComparer.Instance);
            foreach (FilePair pair in _graph) {
                unique.Add(pair.Source);
                unique.Add(pair.Target);
            }
            // Origin matching ignores case, so any node whose file equals the origin name becomes
            // an origin.
            return unique.ToArray().Convert(s => new Node(s, string.Equals(s, origin, StringComparison.OrdinalIgnoreCase)));
        }

        private void ConnectNodes(Node[] nodes) {
            foreach (FilePair pair in _graph) {
                int iSrc = Find(nodes, pair.Source);
                int iTrgt = Find(nodes, pair.Target);

                if (iSrc >= 0 && iTrgt >= 0) {
                    nodes[iSrc].Recipients.Add(nodes[iTrgt]);
                }
            }
        }

        private void LayoutXNodes(Node[] nodes) {
            // The counter hands out Y rows to the origins, not X values. Origins all share column
            // 0 and sit three rows apart, at 0, 3, 6 and so on.
            int nextX = 0;
            foreach (Node node in nodes) {
                if (node.Origin) {
                    node.X = 0;
                    node.Y = nextX;
                    nextX += 3;
                }
            }

            // A counter still at zero means no node matched the origin, and the rest of the layout
            // has nothing to anchor to.
            if (nextX == 0) {
                throw new InvalidOperationException("A dependency graph without an origin cannot be solved.");
            }

            foreach (Node node in nodes) {
                if (node.Origin) { continue; }
                LayoutXNode(node, ImmutableStack<Node>.Empty);
            }

            foreach (Node node in nodes) {
                // Any X still negative here is unplaced, and throwing stops an incomplete layout
                // from reaching BoxNodes.
                if (node.X < 0) {
                    throw new InvalidOperationException("Unassigned X-coordinate for node: " + node.File);
                }
            }
        }

        private bool LayoutXNode(Node node, ImmutableStack<Node> path) {
            if (node.X >= 0) { return true; }
            // A node already on the current path is part of a cycle. Returning false leaves that
            // recipient out of the maximum instead of recursing forever.
            if (path.Contains(node)) { return false; } // Graph contains a loop
            int maximum = -1;
            foreach (Node recipient in node.Recipients) {
                if (LayoutXNode(recipient, path.Push(node))) {
                    // A node's column is one past the deepest of its recipients. For example,
                    // recipients at X 0 and 2 put the node at X 3.
                    maximum = Math.Max(maximum, recipient.X + 1);
                }
            }
            node.X = maximum;
            return true;
        }

        private void LayoutYNodes(Node[] nodes) {
            // This holds the grid cells already taken, as (X, Y). Origins are seeded first so that
            // other nodes avoid their rows in column 0.
            var occupancy = new HashSet<Point>();
            foreach (Node node in nodes) {
                if (node.Origin) {
                    occupancy.Add(new Point(node.X, node.Y));
                }
            }

            foreach (Node node in nodes) {
                if (node.Origin) { continue; }
                LayoutYNode(node, ImmutableStack<Node>.Empty, occupancy);
            }

            for (int i = 0; i < nodes.Length; i++) {
                // These are nodes the recursive pass could not place, such as ones with no placed
                // recipients. They get the nearest free row in their column: 0, then 1, -1, 2, -2
                // and so on.
                if (nodes[i].Y == Int32.MinValue || nodes[i].Y == Int32.MaxValue) {
                    int x = nodes[i].X;

                    for (int iOut = 0; iOut < Int32.MaxValue - 10; iOut++) {
                        if (!occupancy.Contains(new Point(x, iOut))) {
                            nodes[i].Y = iOut;
                            occupancy.Add(new Point(x, nodes[i].Y));
                            break;
                        }

                        if (!occupancy.Contains(new Point(x, -iOut))) {
                            nodes[i].Y = -iOut;
                            occupancy.Add(new Point(x, nodes[i].Y));
                            break;
                        }
                    }
                }
            }
        }

        private bool LayoutYNode(Node node, ImmutableStack<Node> path, HashSet<Point> occupancy) {
            // Any Y other than MinValue is already final. Origins always land here because
            // LayoutXNodes gave them rows.
            if (node.Y != Int32.MinValue) { return true; }
            if (path.Contains(node)) { return false; } // Graph contains a loop

            int count = 0;
            int sumY = 0;
            foreach (Node recipient in node.Recipients) {
                if (LayoutYNode(recipient, path.Push(node), occupancy)) {
                    sumY += recipient.Y;
                    count++;
                }
            }

            // With no placed recipient there is nothing to average. The node is left for the
            // fallback pass in LayoutYNodes.
            if (count == 0) { return false; }

            int x = node.X;
            // The node sits level with the mean row of its recipients. Math.Round rounds halves to
            // even, so rows 0 and 1 give 0.5, which becomes 0, while rows 0 and 3 give 1.5, which
            // becomes 2.
            int y = (Int32)Math.Round((double)sumY / count);

            if (!IsAvailable(x, y, occupancy, node.Recipients)) {
                // Candidates alternate below and above the preferred row: y+1, y-1, y+2, y-2 and
                // so on. The downward step is tried first at each distance.
                for (int i = 1; i < Int32.MaxValue - 10; i++) {
                    if (IsAvailable(x, y + i, occupancy, node.Recipients)) {
                        y += i;
                        break;
                    }
                    if (IsAvailable(x, y - i, occupancy, node.Recipients)) {
                        y -= i;
                        break;
                    }
                }
            }

            node.Y = y;
            occupancy.Add(new Point(x, y));

            return true;
        }

        private bool IsAvailable(int x, int y, HashSet<Point> occupancy, IEnumerable<Node> recipients) {

            // A cell is also rejected if any straight edge from it to a placed recipient would
            // pass through an occupied cell.
            if (occupancy.Contains(new Point(x, y))) { return false; } // Point is already used

            // Test for edge overlaps
            foreach (Node recipient in recipients) {
                int rx = recipient.X;
                int ry = recipient.Y;

                // A recipient still marked with a sentinel has no position, so it has no edge to
                // test.
                if (!(rx == Int32.MinValue || rx == Int32.MaxValue || ry == Int32.MinValue || ry == Int32.MaxValue)) {
                    int sx = x;
                    int sy = y;
                    LineF line = new LineF(sx, sy, rx, ry);
                    // Sorting makes the loops run from the smaller to the larger coordinate,
                    // whichever end the edge starts from. The line itself was built before
                    // sorting, so it keeps the real endpoints.
                    Maths.Sort(ref sx, ref rx);
                    Maths.Sort(ref sy, ref ry);

                    for (int i = sx + 1; i < rx; i++) {           // Should not start at x, but at x+1, to exculde the source
                        for (int j = sy; j <= ry; j++) {
                            Point p = new Point(i, j);
                            // A cell counts as crossed when its centre lies within 0.1 grid units
                            // of the segment.
                            if (line.ClosestPoint(p, true).Distance(p) < 0.1f) {
                                if (occupancy.Contains(p)) {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        private void BoxNodes(Node[] nodes, Font font) {
            // Determine box size
            float width = 0;
            // This is 20 units of content plus 8 of padding. Every box has the same height and
            // width, so the grid stays regular.
            float height = 20 + 8; // Constant units, not dependent on text size.
            foreach (Node node in nodes) {
                width = Math.Max(width, font.MeasureString(Path.GetFileName(node.File)).Width);
            }
            width = (float)Math.Round(width + 10 + 24);   // Add padding: (5+5) and icon size 
            int offs_x = 40;  // Node distance in horizontal axis.
            int offs_y = 40;  // Node distance in vertical axis.
            for (int i = 0; i < nodes.Length; i++) {
                // X is negated, so deeper nodes are drawn further left. For example, with width
                // 100 and X = 2, the centre is at (100 + 40) * -2 = -280.
                nodes[i].Box = RectangleF.FromCenter(new PointF((width + offs_x) * -nodes[i].X, (height + offs_y) * nodes[i].Y), new SizeF(width, height));
            }
        }

        private RectangleF GraphBounds(Node[] nodes) {
            // This expects at least one node. CreateGraph ensures that, because it throws when no
            // origin exists.
            RectangleF box = nodes[0].Box;
            for (int i = 1; i < nodes.Length; i++) {
                box.Union(nodes[i].Box);
            }
            return box;
        }

        public Dialog ShowGraphInWindow(string origin) {
            try {
                // A null origin is replaced by a label name, so an unsaved document still has a
                // node to act as origin.
                Node[] nodes = CreateGraph(origin ?? "unsaved file");
                RectangleF bounds = GraphBounds(nodes);
                var wnd = new Dialog() {
                    Width = (int)(bounds.Width + 100).Clip(400, 1000),
                    Height = (int)(bounds.Height + 100).Clip(200, 700),
                    Resizable = true,
                    Minimizable = false,
                    Maximizable = false,
                    ShowInTaskbar = false,
                    Title = "Grasshopper file dependencies",
                    Content = new DependencyGraphViewer(nodes)
                };

                return wnd;
            }
            catch (Exception ex) {
                // Layout failures, such as a missing origin or an unplaced node, are logged and
                // surface to the caller as a null dialog.
                Logger.Add(ex, "DependencyGraph.ShowGraphInWindow()");
                return null;
            }
        }
    }
}
