/*
 * Shows a document's file-dependency graph as boxes joined by arrows, with pan, zoom, selection,
 * snapping drags, tooltips and a context menu. Node boxes live in the node array and are changed
 * in place while dragging; edges are rebuilt from each node's recipients on every paint, and that
 * edge array is what hit testing, tooltips and edge drags read. A primary press first runs
 * selection, then either starts a drag (recording moves and snap targets) or a window selection.
 * Moves apply one shared offset, and the release ends the drag and, if the lead node moved, writes
 * every node centre into the document's custom values, which RestoreLayout reads back keyed by a
 * portable file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using GrasshopperIO;

namespace Grasshopper2.Doc
{

    internal sealed class DependencyGraphViewer : FlexControl
    {
        /// <summary>
        /// Shared with the caller; node boxes are overwritten here when dragging and restoring
        /// layout.
        /// </summary>
        readonly DependencyGraph.Node[] _nodes;
        /// <summary>
        /// Replaced on every paint by DrawEdges, so edge hits always refer to the geometry last
        /// drawn.
        /// </summary>
        Edge[] _edges;
        readonly OrthoGrid _grid;
        readonly Document _document;
        const string LayoutKey = "DependencyLayout";
        /// <summary>
        /// Non-null only while a drag is in progress; the move, release and key handlers use that
        /// as their drag flag.
        /// </summary>
        MoveData[] _moves;
        /// <summary>
        /// Holds file paths rather than indices, compared with the file-path comparer, so selection
        /// is matched by file name.
        /// </summary>
        readonly HashSet<string> _selection = new HashSet<string>(DocumentDependencies.FilePathComparer.Instance);

        readonly IIcon _unknownType = AbstractIcon.FromName("UnknownFile");
        readonly IIcon _grasshopper1Type = AbstractIcon.FromName("Grasshopper1File");
        readonly IIcon _grasshopper2Type = AbstractIcon.FromName("Grasshopper2File");
        readonly IIcon _grasshopperDType = AbstractIcon.FromName("Grasshopper1DataFile");
        readonly IIcon _privizamType = AbstractIcon.FromName("RhinoFile");
        readonly IIcon _other3dType = AbstractIcon.FromName("RhinoFile");
        readonly IIcon _textType = AbstractIcon.FromName("TextFile");

        /// <summary>
        /// Boxes of the nodes that are not being dragged, built when a drag starts and cleared on
        /// release.
        /// </summary>
        SnappingConstraints _snapConstraints;
        /// <summary>
        /// The last snap results per axis; they are both applied to the drag offset and drawn as
        /// feedback.
        /// </summary>
        SnappingAction _snapX;
        SnappingAction _snapY;

        public DependencyGraphViewer(DependencyGraph.Node[] nodes, Document document)
        {
            _nodes = nodes;
            _document = document;
            _grid = OrthoGrid.DefaultTight;

            AllowPan = true;
            AllowZoom = true;
            MinimumZoom = 0.5f;
            MaximumZoom = 5.0f;

            Draw += DrawHandler;
            MouseDown += MouseDownHandler;
            MouseMove += MouseMoveHandler;
            MouseUp += MouseUpHandler;
            KeyDown += KeyDownHandler;
            WindowSelection += WindowSelectionHandler;
            PopulateContextMenu += PopulateMenuHandler;
            MouseDwell += DwellHandler;
            SizeChanged += SizeChangedHandler;
        }

        /// <summary>
        /// Frames the content the first time the control has a real size, since the view cannot be
        /// centred on a zero-sized control.
        /// </summary>
        void SizeChangedHandler(object sender, EventArgs e)
        {
            if (Width <= 0 || Height <= 0)
                return;

            // Only run this once.
            SizeChanged -= SizeChangedHandler;

            // Set the view to frame the node content.
            RectangleF bounds = _nodes[0].Box;
            for (int i = 1; i < _nodes.Length; i++)
                bounds.Union(_nodes[i].Box);
            // Centres the union of all node boxes in the control's current pixel rectangle.
            Projection = Projection.SetCentre(bounds.Center, new RectangleF(0, 0, Width, Height));
        }

        /// <summary>
        /// Positions nodes from the layout saved in the document, leaving any node without a saved
        /// entry where it is.
        /// </summary>
        internal static void RestoreLayout(DependencyGraph.Node[] nodes, Document? document)
        {
            if (document is null)
                return;

            var layout = document.CustomValues.Get(LayoutKey, default(KeyedValues));
            if (layout is null)
                return;

            string origin = OriginFolder(document);

            // Sentinel distinguishes "saved at (0, 0)" from "not saved".
            var sentinel = new PointF(float.NaN, float.NaN);
            foreach (var node in nodes)
            {
                // Keys must be built the same way as in StoreLayout, with the same origin folder,
                // or no entry will match.
                var saved = layout.Get(LayoutName(node.File, origin), sentinel);
                if (!float.IsNaN(saved.X) && !float.IsNaN(saved.Y))
                    node.Box = RectangleF.FromCenter(saved, node.Box.Size);
            }
        }

        /// <summary>
        /// Builds a fresh layout from the current nodes only and stores it under the layout key, so
        /// only files in the present graph get entries.
        /// </summary>
        void StoreLayout()
        {
            if (_document is null)
                return;

            string origin = OriginFolder(_document);
            var layout = new KeyedValues();
            foreach (var node in _nodes)
                layout.Set(LayoutName(node.File, origin), node.Box.Center);
            _document.CustomValues.Set(LayoutKey, layout);
        }

        /// <summary>Folder containing the inspected root document, or null if unsaved.</summary>
        static string? OriginFolder(Document document)
        {
            string path = document.File.Path;
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // GetDirectoryName can throw on malformed paths; returning null then makes LayoutName
            // keep absolute names.
            try { return System.IO.Path.GetDirectoryName(path); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Reduces an absolute dependency path to a portable, root-relative name
        /// when the two share an ancestor folder; otherwise the name is untouched.
        /// </summary>
        static string? LayoutName(string? file, string? folder)
        {
            // With no origin folder (unsaved document) the name stays absolute.
            if (folder is null || string.IsNullOrWhiteSpace(file))
                return file;

            try
            {
                if (!System.IO.Path.IsPathRooted(file))
                    return file;

                // The trailing separator makes Uri treat the folder as a directory; without it
                // MakeRelativeUri would resolve against its parent and drop the last folder name.
                string dir = folder.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                var root = new Uri(dir);

                // MakeRelativeUri percent-encodes (and spares / : #), so restore characters.
                string relative = Uri.UnescapeDataString(root.MakeRelativeUri(new Uri(file)).ToString());

                // Not under the folder: keep the original absolute name.
                if (System.IO.Path.IsPathRooted(relative) || relative.Contains("://"))
                    return file;

                return relative.Replace('/', System.IO.Path.DirectorySeparatorChar);
            }
            catch (Exception)
            {
                // Uri construction throws on paths it cannot parse; those names are used
                // unchanged.
                return file;
            }
        }

        /// <summary>
        /// A primary press is resolved in order: selection change, then drag, then window selection
        /// on empty space.
        /// </summary>
        void MouseDownHandler(object sender, MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                // Ensures a redraw when the press clears the selection.
                Invalidate();   // Ensures a redraw when clearing selection

                // Check for selection
                var location = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
                bool hasElement = ElementAt(location, out int nodeIndex, out int edgeIndex);


                // A true result means a modifier mode changed the selection, so the press must not
                // also start a drag.
                if (HandleSelection(nodeIndex, edgeIndex))
                {
                    e.Handled = true;
                    return;
                }

                if (hasElement)
                {
                    if (nodeIndex >= 0)
                        BeginMoveNodes(location, nodeIndex);
                    else if (edgeIndex >= 0)
                        BeginMoveEdges(location, edgeIndex);
                    e.Handled = true;
                    return;
                }

                // Only reached when nothing was hit; in Promote mode HandleNodeSelection has
                // already cleared the selection.
                BeginWindowSelect();
            }
        }

        /// <summary>
        /// Collects every node whose box the window selects, then combines that list with the
        /// current selection by the active mode.
        /// </summary>
        void WindowSelectionHandler(object sender, WindowSelectionEventArgs e)
        {
            var selection = new List<string>();
            foreach (var node in _nodes)
            {
                if (e.Window.Selects(node.Box, 0.5f))
                    selection.Add(node.File);
            }

            switch (this.SelectionMode())
            {
                // Unrecognised modes leave the selection untouched.
                default:
                    return;
                case SelectionMode.Promote:
                    _selection.Clear();
                    _selection.UnionWith(selection);
                    break;
                case SelectionMode.Include:
                    _selection.UnionWith(selection);
                    break;
                case SelectionMode.Exclude:
                    _selection.ExceptWith(selection);
                    break;
                case SelectionMode.Inverse:
                    foreach (string s in selection)
                        _selection.Toggle(s);
                    break;
            }
        }

        /// <summary>
        /// Adds an open command only for nodes; right-clicking an edge or empty space adds nothing.
        /// </summary>
        void PopulateMenuHandler(object sender, PopulateContextMenuEventArgs e)
        {
            var location = Map(e.MouseEvent.Location, CoordinateSystem.Control, CoordinateSystem.Content);

            if (!ElementAt(location, out int nodeIndex, out int edgeIndex))
                return;

            if (nodeIndex >= 0)
            {
                string file = _nodes[nodeIndex].File;
                string fn = System.IO.Path.GetFileName(file);
                e.Menu.AddItem(Cmd.Create("Open '" + fn + "'", "Close the dependency graph viewer and open the '" + fn + "' file.", (_, __) =>
                {
                    (ParentWindow as Dialog)?.Close();
                    Editor.Instance?.Documents.TryOpenDocument(file, OpenDocumentOptions.Default);
                }));
            }
        }

        /// <summary>
        /// Edges take priority here because ElementAt reports an edge only when no node was hit.
        /// </summary>
        bool HandleSelection(int nodeIndex, int edgeIndex)
        {
            if (edgeIndex >= 0)
                return HandleEdgeSelection(edgeIndex);

            return HandleNodeSelection(nodeIndex);
        }

        bool HandleNodeSelection(int index)
        {
            // A press on empty space clears the selection only in Promote mode, and never claims
            // the press.
            if (index < 0)
            {
                if (this.SelectionMode() == SelectionMode.Promote)
                    _selection.Clear();
                return false;
            }

            switch (this.SelectionMode())
            {
                case SelectionMode.Promote:
                    // Clicking an already selected node keeps the whole selection so it can be
                    // dragged together; clicking an unselected one makes it the only selection.
                    // Returning false lets the drag begin.
                    if (!_selection.Contains(_nodes[index].File))
                    {
                        _selection.Clear();
                        _selection.Add(_nodes[index].File);
                    }
                    return false;
                case SelectionMode.Include:
                    _selection.Add(_nodes[index].File);
                    return true;
                case SelectionMode.Exclude:
                    _selection.Remove(_nodes[index].File);
                    return true;
                case SelectionMode.Inverse:
                    _selection.Toggle(_nodes[index].File);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Modifier modes apply to both end files of the edge; Promote returns false so the press
        /// drags the edge's two nodes instead.
        /// </summary>
        bool HandleEdgeSelection(int index)
        {
            switch (this.SelectionMode())
            {
                case SelectionMode.Promote:
                    return false;
                case SelectionMode.Include:
                    _selection.Add(_edges[index].A.File);
                    _selection.Add(_edges[index].B.File);
                    return true;
                case SelectionMode.Exclude:
                    _selection.Remove(_edges[index].A.File);
                    _selection.Remove(_edges[index].B.File);
                    return true;
                case SelectionMode.Inverse:
                    _selection.Toggle(_edges[index].A.File);
                    _selection.Toggle(_edges[index].B.File);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The pressed node goes first because dragging and snapping measure from the first move
        /// entry; the rest of the selection follows.
        /// </summary>
        void BeginMoveNodes(PointF point, int nodeIndex)
        {
            // Capacity covers the selection plus the pressed node, which may or may not be
            // selected.
            var moveMe = new List<MoveData>(_selection.Count + 1)
            {
                new MoveData(nodeIndex, point, _nodes[nodeIndex].Box),
            };

            for (int i = 0; i < _nodes.Length; i++)
            {
                if (i == nodeIndex)
                    continue;
                if (_selection.Contains(_nodes[i].File))
                    moveMe.Add(new MoveData(i, point, _nodes[i].Box));
            }

            _moves = moveMe.ToArray();
            BuildSnapConstraints();
        }

        /// <summary>
        /// Drags just the edge's two end nodes, whatever the selection holds.
        /// </summary>
        void BeginMoveEdges(PointF point, int edgeIndex)
        {
            var edge = _edges[edgeIndex];
            int a = _nodes.FirstIndexOf(edge.A);
            int b = _nodes.FirstIndexOf(edge.B);
            _moves = new[]
            {
                new MoveData(a, point, _nodes[a].Box),
                new MoveData(b, point, _nodes[b].Box),
            };
            BuildSnapConstraints();
        }

        /// <summary>
        /// Every node that is not moving becomes a snap target, so moving nodes never snap to
        /// themselves or each other.
        /// </summary>
        void BuildSnapConstraints()
        {
            var moving = new HashSet<int>();
            foreach (var move in _moves)
                moving.Add(move.Index);

            var constraints = new List<RectangleF>(_nodes.Length);
            for (int i = 0; i < _nodes.Length; i++)
            {
                if (moving.Contains(i))
                    continue;
                constraints.Add(_nodes[i].Box);
            }

            _snapConstraints = new SnappingConstraints(constraints.ToArray());
        }

        /// <summary>
        /// All entries share one press point, so a single offset from it, after snapping, moves
        /// each node from its box at press time; this keeps nodes from drifting relative to each
        /// other.
        /// </summary>
        void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary && _moves is not null)
            {
                var location = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
                float dx = location.X - _moves[0].Down.X;
                float dy = location.Y - _moves[0].Down.Y;

                Snap(ref dx, ref dy);

                foreach (var move in _moves)
                {
                    _nodes[move.Index].Box = move.Initial.Move(dx, dy);
                }
                Invalidate();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Compares only the lead node's position; if it stayed put, a plain click does not rewrite
        /// the stored layout.
        /// </summary>
        void MouseUpHandler(object? sender, MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary && _moves is not null)
            {
                var move = _moves[0];
                bool moved = _nodes[move.Index].Box.Location != move.Initial.Location;
                // Clearing the move array ends the drag; clearing the snap actions removes their
                // feedback from the next paint.
                _moves = null;
                _snapConstraints = null;
                _snapX = null;
                _snapY = null;

                // Record for persistence now that a real move has been committed.
                if (moved)
                    StoreLayout();

                Invalidate();
                e.Handled = true;
            }
        }


        /// <summary>
        /// S with no modifiers toggles object snapping, but only during a drag.
        /// </summary>
        void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (_moves is null)
                return;

            if (e.Key == Keys.S && e.Modifiers == Keys.None)
            {
                Settings.CanvasSnapToObjects.Value = !Settings.CanvasSnapToObjects.Value;
                // Old snap actions are dropped at once; new ones appear on the next mouse move,
                // which runs Snap again.
                _snapX = null;
                _snapY = null;
                Invalidate();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Adjusts the raw drag offset in place: snapping to other nodes, then optional axis
        /// locking while Shift is held.
        /// </summary>
        void Snap(ref float dx, ref float dy)
        {
            // Reset first so feedback from an earlier move never outlives a move that finds no
            // snap.
            _snapX = null;
            _snapY = null;

            // Nothing to snap to, do nothing
            if (!Settings.CanvasSnapToObjects.Value || _snapConstraints is null)
                return;

            // Snapping is tested on the lead node's box only; other moving nodes just follow the
            // same offset.
            var movingBounds = _moves[0].Initial;
            var visible = VisibleFrame;

            _snapConstraints.SnapRectangle(movingBounds.Move(dx, dy), SnappingSettings.Current, visible, out _snapX, out _snapY);

            // Orthogonal search
            if (ShiftKeyDown)
            {
                // The larger offset decides the axis kept. Example: dx = 30, dy = 8 keeps
                // horizontal motion, sets dy to 0 and replaces any vertical snap with a horizontal
                // line through the lead node's starting centre.
                if (Math.Abs(dx) > Math.Abs(dy))
                {
                    dy = 0;
                    _snapY = SnappingAction.HorizontalOrthoAction(movingBounds.Center.Round(), visible);
                }
                else
                {
                    dx = 0;
                    _snapX = SnappingAction.VerticalOrthoAction(movingBounds.Center.Round(), visible);
                }
            }



            // Each snap action contributes an extra offset on its axis on top of the raw offset.
            if (_snapX is not null)
                dx = dx + _snapX.ΔX;
            if (_snapY is not null)
                dy = dy + _snapY.ΔY;
        }

        /// <summary>
        /// Shows a tooltip for a node, or for an edge when no node is under the point.
        /// </summary>
        void DwellHandler(object sender, MouseDwellEventArgs e)
        {
            if (ElementAt(e.ContentPoint, out int nodeIndex, out int edgeIndex))
            {
                if (nodeIndex >= 0)
                {
                    HoverNode(_nodes[nodeIndex]);
                    return;
                }
                else if (edgeIndex >= 0)
                {
                    HoverEdge(_edges[edgeIndex]);
                    return;
                }
            }
        }

        void HoverNode(DependencyGraph.Node node)
        {
            // Asks whether the node is among its own recipients; the tooltip text treats that as
            // being in a dependency loop.
            bool isRecipient = node.IsRecipient(node);

            string title;
            IIcon icon;
            string description;

            // The origin node gets its own title, icon and text.
            if (node.Origin)
            {
                title = "Dependency Origin";
                icon = AbstractIcon.FromName("FileDependencyOrigin");
                description = "This graph is constructed from only those dependencies" + Environment.NewLine +
                                "which are visible from the origin. Any files which depend" + Environment.NewLine +
                                "on this origin are not shown." + Environment.NewLine + Environment.NewLine +
                                node.File;
                if (isRecipient)
                    description += Environment.NewLine + Environment.NewLine +
                                "This file is part of a dependency loop. This loop" + Environment.NewLine +
                                "must be broken before dependencies can work again.";
                Frame.Show(icon, title, description, false, isRecipient);
                return;
            }

            title = "File Dependency";
            icon = AbstractIcon.FromName("FileDependencySource");
            description = "This file is a dependency of the origin. That means" + Environment.NewLine +
                            "the origin requires this file to exist so it can harvest" + Environment.NewLine +
                            "the required data from it." + Environment.NewLine + Environment.NewLine +
                            node.File;
            if (isRecipient)
                description += Environment.NewLine + Environment.NewLine +
                            "This file is part of a dependency loop. This loop" + Environment.NewLine +
                            "must be broken before dependencies can work again.";

            Frame.Show(icon, title, description, false, isRecipient);
        }

        /// <summary>
        /// A is the source and B the recipient, so the text reads as B depending on A. A
        /// bidirectional edge gets its own text; otherwise a cyclical edge gets a loop warning
        /// appended.
        /// </summary>
        void HoverEdge(Edge edge)
        {
            string title = "File Dependency Relation";
            string a = System.IO.Path.GetFileName(edge.A.File);
            string b = System.IO.Path.GetFileName(edge.B.File);
            string description = "Represents a dependency of '" + b + "' on '" + a + "'." + Environment.NewLine +
                                "That is, data flows from " + a + " to " + b + ".";
            if (edge.Bidirectional)
            {
                description = "Represents a bidirectional dependency between files" + Environment.NewLine +
                                "'" + b + "' and '" + a + "'." + Environment.NewLine + Environment.NewLine +
                                "Bidirectional causality is not allowed and must" + Environment.NewLine +
                                "be broken before dependencies can work again.";
            }
            else if (edge.Cyclical)
            {
                description += Environment.NewLine + Environment.NewLine +
                                "This dependency relation is part of a closed loop." + Environment.NewLine +
                                "This loop must be broken before dependencies can work again.";
            }
            Frame.Show(AbstractIcon.FromName("FileDependencyConnection"), title, description, false, edge.Cyclical);
        }

        /// <summary>
        /// Finds the node, or failing that the nearest edge, at `location`.
        /// </summary>
        bool ElementAt(PointF location, out int nodeIndex, out int edgeIndex)
        {
            nodeIndex = -1;
            edgeIndex = -1;

            for (int i = _nodes.Length - 1; i >= 0; i--)
            {
                if (_nodes[i].Box.Contains(location))
                {
                    nodeIndex = i;
                    return true;
                }
            }

            var edges = _edges;
            // Keeps the smallest distance seen with its edge index; if it accepts no edge, no
            // element is found.
            var minimum = new Maths.MinimumSearch<int>((0, 5));
            for (int i = edges.Length - 1; i >= 0; i--)
            {
                // Reads the edge array built by the last paint.
                var closest = edges[i].Line.ClosestPoint(location, true);
                minimum.Consider(closest.Distance(location), i);
            }

            if (minimum.HasInstance)
            {
                edgeIndex = minimum.Instance;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Order matters: fill and grid sit underneath, nodes cover the arrow ends, and snap lines
        /// and the window outline stay on top.
        /// </summary>
        void DrawHandler(object sender, ControlDrawEventArgs e)
        {
            DrawWindowSelectionFill();
            DrawGrid(e.Graphics.ContentContext);

            DrawEdges(e.Graphics.ContentContext, Editor.Instance.Canvas.Skin);
            DrawNodes(e.Graphics.ContentContext, Editor.Instance.Canvas.Skin);

            DrawSnappingFeedback(e.Graphics.ContentContext);
            DrawWindowSelectionEdge();
        }

        void DrawSnappingFeedback(Context context)
        {
            if (_snapX is null && _snapY is null)
                return;

            var settings = SnappingSettings.Current;
            if (!settings.Feedback)
                return;

            _snapX?.Draw(context, settings.Colour);
            _snapY?.Draw(context, settings.Colour);
        }

        void DrawGrid(Context context)
        {
            var pSpace = VisibleFrame;
            if (pSpace.IsEmpty)
                return;

            _grid.Setup(pSpace, PointF.Empty, new SizeF(100f, 100f));
            _grid.Draw(context, GridElements.Axes | GridElements.Lines);
        }

        /// <summary>
        /// Draws an arrow for every node-to-recipient pair and records each drawn arrow as an Edge
        /// for hit testing and tooltips.
        /// </summary>
        void DrawEdges(Context context, Skin skin)
        {
            var edges = new List<Edge>();
            foreach (var node in _nodes)
            {
                node.Box.AdjustSides(-2);
                foreach (var recipient in node.Recipients)
                {
                    Topology(node, recipient, out bool bidirectional, out bool cyclical);

                    // Bidirectional edges will be drawn in one direction only, as a 
                    // double arrow.
                    if (bidirectional && string.CompareOrdinal(node.File, recipient.File) < 0)
                        continue;
                    LineF connection = Connection(node.Box, recipient.Box, bidirectional);
                    // Edges in a cycle use the skin's error colour; others use the normal wire
                    // colour. The pen is disposed after each arrow.
                    using (var pen = new Pen(cyclical ? skin.Messaging.Error : skin.Wires[WireKind.Item].Normal, 3))
                    {
                        edges.Add(new Edge(node, recipient, connection, bidirectional, cyclical));
                        if (bidirectional)
                            context.Graphics.DrawArrowBi(pen, connection, 4);
                        else
                            context.Graphics.DrawArrow(pen, connection, 4);
                    }
                }
            }
            _edges = edges.ToArray();
        }

        /// <summary>
        /// The origin always shows the Grasshopper 2 icon and the normal shades; other nodes use
        /// the hidden shades and an icon by file type, falling back to the unknown icon.
        /// </summary>
        void DrawNodes(Context context, Skin skin)
        {
            foreach (var node in _nodes)
            {
                var slab = new SlabF(node.Box, skin.Shape.Thickness, skin.Shape.Corners);
                Shade shade;

                IIcon type = _unknownType;

                if (node.Origin)
                {
                    type = _grasshopper2Type;
                    shade = _selection.Contains(node.File) ? skin.Shades[ShadeKind.NormalSelected] : skin.Shades[ShadeKind.Normal];
                }
                else
                {
                    shade = _selection.Contains(node.File) ? skin.Shades[ShadeKind.HiddenSelected] : skin.Shades[ShadeKind.Hidden];
                    switch (node.Type)
                    {
                        case DependencyGraph.NodeFileType.Grasshopper1:
                            type = _grasshopper1Type; break;
                        case DependencyGraph.NodeFileType.Grasshopper2:
                            type = _grasshopper2Type; break;
                        case DependencyGraph.NodeFileType.GrasshopperData:
                            type = _grasshopperDType; break;
                        case DependencyGraph.NodeFileType.RhinoModel:
                            type = _privizamType; break;
                        case DependencyGraph.NodeFileType.GenericModel:
                            type = _other3dType; break;
                        case DependencyGraph.NodeFileType.Text:
                            type = _textType; break;
                    }
                }

                context.Graphics.DrawShape(slab, shade);
                // The left 28 units of the top face hold a 24×24 icon; the file name is centred in
                // the rest.
                slab.Apex.SplitHorizontal(slab.Apex.Left + 28, out var icon, out var text);
                var iconContext = new IconContext(context, RectangleF.FromCenter(icon.Center, new SizeF(24, 24)), shade.Apex);
                type.Draw(iconContext);
                context.Graphics.DrawCenteredText(text.Center, StandardFonts.Sans(), shade.Text, System.IO.Path.GetFileName(node.File));
            }
        }

        /// <summary>
        /// Example: A → B and B → A directly gives both flags true; in A → B → C → A, the pair A, B
        /// is only cyclical.
        /// </summary>
        static void Topology(DependencyGraph.Node a, DependencyGraph.Node b, out bool bidirectional, out bool cyclical)
        {
            // Degenerate 2-cycle with a direct edge. Walking transitively via `IsRecipient` would spuriously report a direct edge inside any long cycle.
            bidirectional = b.IsDirectRecipient(a);
            cyclical = bidirectional || b.IsRecipient(a);
        }

        /// <summary>
        /// Finds a short line between the two box borders: the point on B nearest A's centre, the
        /// point on A nearest that, then the point on B nearest that again, with both boxes shrunk
        /// by 2.
        /// </summary>
        static LineF Connection(RectangleF boxA, RectangleF boxB, bool bidirectional)
        {
            boxA = boxA.AdjustSides(-2);
            boxB = boxB.AdjustSides(-2);

            var a = boxB.ClosestPointOn(boxA.Center);
            var b = boxA.ClosestPointOn(a);
            a = boxB.ClosestPointOn(b);
            var connection = new LineF(b, a);
            // Converts a fixed length of 7 into a fraction of the line. Example: a 70-unit line
            // gives 0.1; a two-way line loses 7 at each end, a one-way line gains 7 at its start
            // and loses 7 at its end.
            float arrowRatio = 7f / connection.Length;
            if (bidirectional)
            {
                connection = new LineF(connection.PointAt(arrowRatio), connection.PointAt(1 - arrowRatio));
            }
            else
            {
                connection = new LineF(connection.PointAt(-arrowRatio), connection.PointAt(1 - arrowRatio));
            }

            return connection;
        }

        /// <summary>
        /// Snapshot of one drawn arrow: A is the source node, B the recipient, and Line the drawn
        /// geometry used for hit testing.
        /// </summary>
        readonly struct Edge
        {
            public readonly LineF Line;
            public readonly bool Cyclical;
            public readonly bool Bidirectional;
            public readonly DependencyGraph.Node A;
            public readonly DependencyGraph.Node B;

            public Edge(DependencyGraph.Node a, DependencyGraph.Node b, LineF line, bool bidirectional, bool cyclical)
            {
                A = a;
                B = b;
                Line = line;
                Cyclical = cyclical;
                Bidirectional = bidirectional;
            }
        }

        /// <summary>
        /// One dragged node: its index into the node array, the press point in content space and
        /// its box at the moment of the press.
        /// </summary>
        sealed class MoveData
        {
            public MoveData(int index, PointF down, RectangleF initialBounds)
            {
                Down = down;
                Index = index;
                Initial = initialBounds;
            }

            public int Index { get; }
            public PointF Down { get; }
            public RectangleF Initial { get; }
        }
    }
}
