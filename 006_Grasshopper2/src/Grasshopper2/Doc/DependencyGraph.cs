/*
 * Records directed links between files, each from a source file to a target file, and turns them
 * into a laid-out diagram centred on one origin file. Connect, AllTargets and AllSources read and
 * write one shared set of file pairs under a lock on that set. CreateGraph then runs a fixed
 * sequence: make one Node per distinct file, add each pair's target to its source's Recipients,
 * give each node a column (X), then a row (Y), then a screen rectangle. ShowGraphInWindow wraps
 * that result in a resizable dialog, and it returns null if layout throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.Doc
{
    public sealed class DependencyGraph
    {
        #region types

        /// <summary>
        /// Broad file category of a node, chosen from its extension by Node.DetermineType.
        /// </summary>
        public enum NodeFileType
        {
            Unknown,
            Grasshopper1,
            Grasshopper2,
            GrasshopperData,
            RhinoModel,
            GenericModel,
            Text,
        }

        public sealed class Node
        {
            /// <summary>
            /// Picks the type from the lower-cased extension, so "Model.3DM" maps to RhinoModel. A
            /// null or empty path counts as Grasshopper2, and any extension not listed gives
            /// Unknown.
            /// </summary>
            public static NodeFileType DetermineType(string file)
            {
                if (string.IsNullOrEmpty(file))
                    return NodeFileType.Grasshopper2;

                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".ghx":
                    case ".gh":    return NodeFileType.Grasshopper1;
                    case ".ghz":   return NodeFileType.Grasshopper2;
                    case ".ghdata":return NodeFileType.GrasshopperData;
                    case ".txt":   return NodeFileType.Text;
                    case ".3dm":   return NodeFileType.RhinoModel;
                    case ".dwg":
                    case ".dxf":
                    case ".igs":
                    case ".iges":  return NodeFileType.GenericModel;
                    default:       return NodeFileType.Unknown;
                }
            }


            /// <summary>
            /// X and Y start at int.MinValue, which the layout passes treat as "not yet placed".
            /// </summary>
            public Node(string file, bool origin)
            {
                File = file;
                Origin = origin;
                Recipients = new List<Node>();

                X = int.MinValue;
                Y = int.MinValue;

                Type = DetermineType(file);
            }
            /// <summary>
            /// Files this node links to: for each pair, the target is added to the source node's
            /// list.
            /// </summary>
            public List<Node> Recipients { get; }
            public string File { get; }
            public bool Origin { get; }
            public NodeFileType Type { get; }

            public int X { get; set; }
            public int Y { get; set; }
            public RectangleF Box { get; set; }

            public bool IsDirectRecipient(Node node) => Recipients.Contains(node);
            public bool IsRecipient(Node node) => IsRecipient(node, ImmutableStack<Node>.Empty);

            /// <summary>
            /// Searches the recipients depth-first, checking direct recipients before recursing.
            /// The stack holds the nodes already on the current path, so a cycle such as A→B→A ends
            /// with false instead of recursing forever.
            /// </summary>
            private bool IsRecipient(Node node, ImmutableStack<Node> stack)
            {
                if (Recipients.Contains(node))
                    return true;

                if (stack.Contains(this))
                    return false;

                foreach (var recipient in Recipients)
                {
                    if (recipient.IsRecipient(node, stack.Push(this)))
                        return true;
                }

                return false;
            }
        }

        #endregion

        #region nested types

        /// <summary>
        /// One source→target link. Both paths must be non-blank, and Source and Target compare
        /// case-insensitively with ordinal rules.
        /// </summary>
        private struct FilePair : IEquatable<FilePair>, IComparable<FilePair>
        {
            private readonly int _hash;

            public FilePair(string source, string target)
            {
                if (string.IsNullOrWhiteSpace(source))
                    throw new ArgumentNullException(nameof(source));

                if (string.IsNullOrWhiteSpace(target))
                    throw new ArgumentNullException(nameof(target));

                Source = source;
                Target = target;

                // Multiplying the target's hash before the XOR means that (a, b) and (b, a) do not
                // simply share a hash, as they would with a plain XOR.
                _hash = source.GetHashCode() ^ Maths.NthPrime(12) * target.GetHashCode();
            }
            public string Source { get; }
            public string Target { get; }

            public bool IsSource(string test)
                => string.Equals(Source, test, StringComparison.OrdinalIgnoreCase);
            public bool IsTarget(string test)
                => string.Equals(Target, test, StringComparison.OrdinalIgnoreCase);

            public override int GetHashCode() => _hash;

            bool IEquatable<FilePair>.Equals(FilePair other)
                => _hash == other._hash && IsSource(other.Source) && IsTarget(other.Target);

            int IComparable<FilePair>.CompareTo(FilePair other)
            {
                int cmp = string.Compare(Source, other.Source, StringComparison.OrdinalIgnoreCase);
                if (cmp == 0)
                    cmp = string.Compare(Target, other.Target, StringComparison.OrdinalIgnoreCase);

                return cmp;
            }
        }

        #endregion

        #region visitors

        /// <summary>
        /// Returns false when an equal pair is already stored.
        /// </summary>
        public bool Connect(string source, string target)
        {
            lock (_graph) return _graph.Add(new FilePair(source, target));
        }

        /// <summary>
        /// This is an iterator, so the lock is taken when enumeration starts and held until it
        /// finishes or is disposed, not when the method is called.
        /// </summary>
        public IEnumerable<string> AllTargets(string source)
        {
            lock (_graph)
            {
                foreach (FilePair pair in _graph)
                    if (pair.IsSource(source))
                        yield return pair.Target;
            }
        }

        public IEnumerable<string> AllSources(string target)
        {
            lock (_graph)
            {
                foreach (FilePair pair in _graph)
                    if (pair.IsTarget(target))
                        yield return pair.Source;
            }
        }

        /// <summary>
        /// The order matters: the Y pass reads the X values and the origins' Y values set by the X
        /// pass, and the boxes need both.
        /// </summary>
        public Node[] CreateGraph(string origin)
        {
            var nodes = CreateNodes(origin);
            ConnectNodes(nodes);

            LayoutXNodes(nodes);
            LayoutYNodes(nodes);

            BoxNodes(nodes, StandardFonts.Sans(FontSize.Normal, FontStyle.None));

            return nodes;
        }

        /// <summary>
        /// Linear, case-insensitive search by path, returning -1 when no node matches.
        /// </summary>
        private static int Find(Node[] nodes, string file)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                if (string.Equals(file, nodes[i].File, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Collects every file named as a source or a target, removing duplicates with the document
        /// file-path comparer. A node is an origin when its path equals origin, ignoring case.
        /// </summary>
        private Node[] CreateNodes(string origin)
        {
            var map = new HashSet<string>(DocumentDependencies.FilePathComparer.Instance);
            foreach (FilePair pair in _graph)
            {
                map.Add(pair.Source);
                map.Add(pair.Target);
            }

            return map.ToArray().Convert(s => new Node(s, string.Equals(s, origin, StringComparison.OrdinalIgnoreCase)));
        }

        private void ConnectNodes(Node[] nodes)
        {
            foreach (FilePair pair in _graph)
            {
                // A pair whose source or target has no node is skipped rather than linked.
                int s = Find(nodes, pair.Source);
                int t = Find(nodes, pair.Target);

                if (s < 0 || t < 0)
                    continue;

                nodes[s].Recipients.Add(nodes[t]);
            }
        }

        /// <summary>
        /// Each origin goes in column 0. Origins are stacked three rows apart (Y = 0, 3, 6, …) so
        /// their neighbourhoods have room. If no node matched the origin, the method throws.
        /// </summary>
        private void LayoutXNodes(Node[] nodes)
        {
            int layer = 0;
            foreach (Node origin in nodes)
            {
                if (!origin.Origin)
                    continue;

                origin.X = 0;
                origin.Y = layer;

                layer += 3;
            }

            if (layer == 0)
                throw new InvalidOperationException("A dependency graph without an origin cannot be solved.");

            foreach (Node node in nodes)
            {
                if (node.Origin)
                    continue;

                LayoutXNode(node, ImmutableStack<Node>.Empty);
            }

            //
            // Sanity pass. Any node still without an X-coordinate cannot be placed.
            //
            foreach (Node node in nodes)
            {
                if (node.X < 0)
                    throw new InvalidOperationException("Unassigned X-coordinate for node: " + node.File);
            }
        }

        /// <summary>
        /// A node's column is one more than the highest column among its recipients. For example,
        /// A→B→origin gives B.X = 1 and A.X = 2. A recipient reached through a cycle returns false
        /// and is left out of the maximum.
        /// </summary>
        private bool LayoutXNode(Node node, ImmutableStack<Node> path)
        {
            if (node.X >= 0)
                return true;

            //
            // If the node is in the path it means it is recursively linked, which isn't anything we can solve.
            //
            if (path.Contains(node))
                return false;

            //
            // If the node has no recipients, then we don't know how to determine its X-location.
            //
            int lowest = -1;
            foreach (Node recipient in node.Recipients)
            {
                if (LayoutXNode(recipient, path.Push(node)))
                    lowest = Math.Max(lowest, recipient.X + 1);
            }

            // A node with no recipients that can be placed keeps lowest = -1, and the sanity pass
            // then rejects it.
            node.X = lowest;
            return true;
        }

        /// <summary>
        /// Origins are marked as occupied first, so later nodes route around them. Nodes that
        /// LayoutYNode could not place are then put in the nearest free row of their own column.
        /// </summary>
        private void LayoutYNodes(Node[] nodes)
        {
            var occupancy = new HashSet<Point>();

            foreach (Node origin in nodes)
            {
                if (origin.Origin)
                    occupancy.Add(new Point(origin.X, origin.Y));
            }

            foreach (Node node in nodes)
            {
                if (node.Origin)
                    continue;

                LayoutYNode(node, ImmutableStack<Node>.Empty, occupancy);
            }

            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i].Y != int.MinValue &&
                    nodes[i].Y != int.MaxValue)
                    continue;

                int x = nodes[i].X;

                // Tries rows 0, 0, 1, -1, 2, -2, … and takes the first one that is free in column
                // x.
                for (int j = 0; j < int.MaxValue - 10; j++)
                {
                    if (!occupancy.Contains(new Point(x, +j)))
                    {
                        nodes[i].Y = +j;
                        occupancy.Add(new Point(x, nodes[i].Y));
                        break;
                    }

                    if (!occupancy.Contains(new Point(x, -j)))
                    {
                        nodes[i].Y = -j;
                        occupancy.Add(new Point(x, nodes[i].Y));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A node's preferred row is the rounded mean Y of its placed recipients. Math.Round rounds
        /// halves to even, so recipients at rows 0 and 3 give 1.5 → 2. Returns false, leaving Y
        /// unset, when no recipient could be placed.
        /// </summary>
        private bool LayoutYNode(Node node, ImmutableStack<Node> path, HashSet<Point> occupancy)
        {
            if (node.Y != int.MinValue)
                return true;

            if (path.Contains(node))
                return false;

            int sum = 0;
            int cnt = 0;

            foreach (Node recipient in node.Recipients)
            {
                if (LayoutYNode(recipient, path.Push(node), occupancy))
                {
                    sum += recipient.Y;
                    cnt++;
                }
            }

            if (cnt == 0) return false;

            int x = node.X;
            int y = (int) Math.Round(sum / (double) cnt);

            // When the preferred cell is taken, or the line to a recipient would pass through an
            // occupied cell, tries y+1, y-1, y+2, y-2, … in turn.
            if (!IsAvailable(x, y, occupancy, node.Recipients))
            {
                for (int i = 1; i < int.MaxValue - 10; i++)
                {
                    if (IsAvailable(x, y + i, occupancy, node.Recipients))
                    {
                        y = y + i;
                        break;
                    }
                    if (IsAvailable(x, y - i, occupancy, node.Recipients))
                    {
                        y = y - i;
                        break;
                    }
                }
            }

            node.Y = y;
            // The chosen cell is reserved at once, so nodes placed later in this pass avoid it.
            occupancy.Add(new Point(x, y));

            return true;
        }

        /// <summary>
        /// Rejects a cell that is already taken. It also rejects a cell when a straight line from
        /// it to any placed recipient passes within 0.1 of an occupied grid point. Recipients still
        /// at the sentinel values are ignored.
        /// </summary>
        private bool IsAvailable(int x, int y, HashSet<Point> occupancy, IEnumerable<Node> recipients)
        {
            if (occupancy.Contains(new Point(x, y)))
                return false;

            foreach (Node recipient in recipients)
            {
                int cx = recipient.X;
                int cy = recipient.Y;

                if (cx == int.MinValue ||
                    cx == int.MaxValue || 
                    cy == int.MinValue ||
                    cy == int.MaxValue)
                    continue;

                int sx = x;
                int sy = y;

                // The line is built before the Sort calls reorder sx/cx and sy/cy, so it keeps the
                // true endpoints while the loops use the reordered bounds.
                var line = new LineF((float) sx, (float) sy, (float) cx, (float) cy);

                Maths.Sort(ref sx, ref cx);
                Maths.Sort(ref sy, ref cy);

                // Only columns strictly between the two ends are scanned. For candidate (2,0) and
                // recipient (0,2), the scan covers column 1, rows 0–2, and an occupied (1,1) lies
                // on the line and blocks the candidate.
                for (int i = sx + 1; i < cx; i++)
                {
                    for (int j = sy; j <= cy; j++)
                    {
                        var p = new Point(i, j);

                        float d = line.ClosestPoint(p, true).Distance(p);
                        if (d < 0.1f && occupancy.Contains(p))
                            return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Every box has the same size: the widest file name plus 34 units of padding, by 28 high.
        /// Columns are placed at -X × (width + 40), so the origin column sits at the right and
        /// sources spread leftward. Rows are 68 apart.
        /// </summary>
        private void BoxNodes(Node[] nodes, Font font)
        {
            var max = 0.0f;

            var boxHeight = 28;

            foreach (Node node in nodes)
            {
                var file = Path.GetFileName(node.File);

                max = Math.Max(max, font.MeasureString(file).Width);
            }

            max = (float) Math.Round(max + 10.0f + 24.0f);

            var boxWidth  = 40;
            var boxMargin = 40;


            for (int i = 0; i < nodes.Length; i++)
                nodes[i].Box = RectangleF.FromCenter(new PointF(-nodes[i].X * (max + boxWidth), nodes[i].Y * (boxHeight + boxMargin)), new SizeF(max, boxHeight));
        }

        /// <summary>
        /// Reads nodes[0] without a check. CreateGraph only returns when an origin exists, so the
        /// array it produces is never empty.
        /// </summary>
        private RectangleF GraphBounds(Node[] nodes)
        {
            RectangleF result = nodes[0].Box;

            for (int i = 1; i < nodes.Length; i++)
                result.Union(nodes[i].Box);

            return result;
        }

        public Dialog ShowGraphInWindow(string origin, Document document)
        {
            try
            {
                // A null origin is looked up as the literal name "unsaved file", so it becomes an
                // origin node only when a stored pair uses that name.
                var nodes = CreateGraph(origin ?? "unsaved file");
                
                // Runs after the computed layout and before the bounds are taken, so the dialog
                // size reflects whatever layout it restores.
                DependencyGraphViewer.RestoreLayout(nodes, document) ;

                var bounds = GraphBounds(nodes);

                return new Dialog
                {
                    Width  = (int) (bounds.Width + 100).Clip(400, 1000),
                    Height = (int) (bounds.Height + 100).Clip(200, 700),

                    Resizable      = true,
                    Minimizable    = false,
                    Maximizable    = false,
                    ShowInTaskbar  = false,
                    Title          = "Grasshopper file dependencies",

                    Content = new DependencyGraphViewer(nodes, document)
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a graph with no origin or an unplaceable node, is logged,
                // and null is returned instead of a dialog.
                Logger.Add(ex, $"{nameof(DependencyGraph)}.{nameof(ShowGraphInWindow)}()");

                return null;
            }
        }

        #endregion

        #region -- Graph --

        /// <summary>
        /// The only stored state: distinct source/target pairs, also used as the lock object by the
        /// public accessors.
        /// </summary>
        private readonly HashSet<FilePair> _graph = new HashSet<FilePair>();
        #endregion
    }
}
