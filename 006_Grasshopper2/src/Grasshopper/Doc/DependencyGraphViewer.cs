/*
 * Draws a pannable, zoomable graph of file dependencies as boxed nodes joined by arrows, and lets
 * the user select, drag and inspect those nodes and arrows. Node positions live in the Box of each
 * DependencyGraph.Node and are rewritten in place while dragging. The selection is a set of file
 * paths, so it follows files rather than array positions. Every paint rebuilds the _edges array,
 * and hit testing, hovering and edge selection read that array, so they depend on a paint having
 * run. A primary press fills _moves, each move offsets the recorded boxes, and the release clears
 * _moves.
 */
#nullable enable

#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Tooltip;
using Grasshopper.UI.Skinning;

using Grasshopper.Extensions;

#endregion

namespace Grasshopper.Doc
{
  sealed class DependencyGraphViewer : FlexControl
  {
    /// <summary>
    /// The caller's array is stored as is; dragging writes new Box values into its elements.
    /// </summary>
    readonly DependencyGraph.Node[] _nodes;
    readonly OrthoGrid              _grid;
    
    /// <summary>
    /// Paths are compared with DocumentDependencies.FilePathComparer, so two spellings it treats as
    /// equal occupy one entry.
    /// </summary>
    readonly HashSet<string> _selection = new HashSet<string>(DocumentDependencies.FilePathComparer.Instance);
    readonly IIcon           _unknownType = AbstractIcon.FromName("UnknownFile");
    readonly IIcon           _grasshopper1Type = AbstractIcon.FromName("Grasshopper1File");
    readonly IIcon           _grasshopper2Type = AbstractIcon.FromName("Grasshopper2File");
    readonly IIcon           _grasshopperDType = AbstractIcon.FromName("Grasshopper1DataFile");
    readonly IIcon           _privizamType = AbstractIcon.FromName("RhinoFile");
    readonly IIcon           _other3dType = AbstractIcon.FromName("RhinoFile");
    readonly IIcon           _textType = AbstractIcon.FromName("TextFile");

    /// <summary>
    /// Not null only between a primary press that hit a node or edge and the next primary release;
    /// MouseMoveHandler drags only while it is set.
    /// </summary>
    MoveData[]? _moves = null;
    /// <summary>
    /// Null until the first DrawEdges call, then replaced on every paint.
    /// </summary>
    Edge[]?     _edges = null;

    public DependencyGraphViewer(DependencyGraph.Node[] nodes)
    {
      _nodes = nodes;
      _grid = OrthoGrid.DefaultTight;

      AllowPan = true;
      AllowZoom = true;
      MinimumZoom = 0.5F;
      MaximumZoom = 5.0F;

      Draw += DrawHandler!;
      MouseDown += MouseDownHandler!;
      MouseMove += MouseMoveHandler!;
      MouseUp += MouseUpHandler!;
      WindowSelection += WindowSelectionHandler!;
      PopulateContextMenu += PopulateMenuHandler!;
      MouseHover += HoverHandler!;
      SizeChanged += SizeChangedHandler!;
    }

    /// <summary>
    /// Runs once. It waits for the first non-zero size, then unsubscribes itself and centres the
    /// view on all nodes.
    /// </summary>
    private void SizeChangedHandler(object sender, EventArgs e)
    {
      if (Width <= 0 || Height <= 0) return;
      SizeChanged -= SizeChangedHandler!;

      // The union starts from element 0, so at least one node is required.
      var bounds = _nodes[0].Box;
      for (int i = 1; i < _nodes.Length; ++i)
        bounds.Union(_nodes[i].Box);

      Projection = Projection.SetCentre(bounds.Center, new RectangleF(0, 0, Width, Height));
    }

    #region Mouse Behaviour

    /// <summary>
    /// Selection is handled first. If it consumes the click, nothing else happens. Otherwise a hit
    /// begins a drag and a miss begins a window selection. In Promote mode selection never consumes
    /// the click, so a plain click both selects a node and starts dragging it.
    /// </summary>
    void MouseDownHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        // Repaints so that any selection change made below becomes visible.
        Invalidate();

        var point = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
        var hit = ElementAt(point, out int index, out int side);
        if (HandleSelection(index, side))
        {
          e.Handled = true;
          return;
        }

        if (hit)
        {
          if (index >= 0)
            BeginMoveNodes(point, index);
          else if (side >= 0)
            BeginMoveEdges(point, side);

          e.Handled = true;
        }
        else BeginWindowSelect();
      }
    }
    /// <summary>
    /// Gathers the files of every node the window selects, then merges them into _selection
    /// according to the current mode: Promote replaces it, Include adds, Exclude removes and
    /// Inverse toggles each file.
    /// </summary>
    void WindowSelectionHandler(object sender, WindowSelectionEventArgs e)
    {
      var selection = new List<string>();
      foreach (var node in _nodes)
        if (e.Window.Selects(node.Box, 0.5F))
          selection.Add(node.File);

      switch (this.SelectionMode())
      {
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
          foreach (var item in selection) _selection.Toggle(item);
          break;
      }
    }
    /// <summary>
    /// Adds an item only when the cursor is over a node; edges and empty space get nothing.
    /// </summary>
    void PopulateMenuHandler(object sender, PopulateContextMenuEventArgs e)
    {
      var location = Map(e.MouseEvent.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      if (ElementAt(location, out int nodeIndex, out int _))
      {
        if (nodeIndex >= 0)
        {
          var file = _nodes[nodeIndex].File;
          var name = Path.GetFileName(file);
          e.Menu.AddItem(Cmd.Create($"Open '{name}'", $"Close the dependency graph viewer and open the '{name}' file.", (_, __) =>
          {
            // If the viewer is hosted in a dialog, that dialog is closed before the editor's
            // canvas is asked to load the file.
            if (ParentWindow is Dialog dlg)
              dlg.Close();

            Editor.Instance?.Canvas?.TryLoadDocument(file, true, true);
          }));
        }
      }
    }

    /// <summary>
    /// Returns true when the click was fully used by a selection change. ElementAt never reports
    /// both indices, so checking the edge first only matters when an edge was hit.
    /// </summary>
    bool HandleSelection(int nodeIndex, int edgeIndex)
    {
      if (edgeIndex >= 0)
        return HandleEdgeSelection(edgeIndex);

      return HandleNodeSelection(nodeIndex);
    }
    /// <summary>
    /// A click on empty space in Promote mode clears the selection and returns false, so a window
    /// selection can start. Promote on an unselected node makes it the only selection. Promote on a
    /// node that is already selected keeps the group, so the whole group can be dragged. Both
    /// Promote cases return false so the drag begins.
    /// </summary>
    bool HandleNodeSelection(int index)
    {
      if (index < 0)
      {
        if (this.SelectionMode() == SelectionMode.Promote)
          _selection.Clear();

        return false;
      }

      switch (this.SelectionMode())
      {
        case SelectionMode.Promote:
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
    /// Promote leaves the selection untouched and returns false so the edge drag starts. The other
    /// modes act on both endpoint files. The index refers to the _edges array built during the last
    /// paint.
    /// </summary>
    bool HandleEdgeSelection(int index)
    {
      switch (this.SelectionMode())
      {
        case SelectionMode.Promote:
          return false;

        case SelectionMode.Include:
          _selection.Add(_edges![index].A.File);
          _selection.Add(_edges![index].B.File);
          return true;

        case SelectionMode.Exclude:
          _selection.Remove(_edges![index].A.File);
          _selection.Remove(_edges![index].B.File);
          return true;

        case SelectionMode.Inverse:
          _selection.Toggle(_edges![index].A.File);
          _selection.Toggle(_edges![index].B.File);
          return true;

        default:
          return false;
      }
    }
    
    /// <summary>
    /// Records the clicked node and every selected node. For example, clicking node 2 while nodes 0
    /// and 2 are selected gives two entries, 0 and 2, each with the press point and its box at that
    /// moment.
    /// </summary>
    void BeginMoveNodes(PointF point, int nodeIndex)
    {
      var moves = new List<MoveData>(_selection.Count);
      for (int i = 0; i < _nodes.Length; ++i)
      {
        if (i == nodeIndex || _selection.Contains(_nodes[i].File))
          moves.Add(new MoveData(i, point, _nodes[i].Box));
      }

      _moves = moves.ToArray();
    }
    /// <summary>
    /// An edge drag moves only its two endpoint nodes, whatever the selection.
    /// </summary>
    void BeginMoveEdges(PointF point, int edgeIndex)
    {
      var edge = _edges![edgeIndex];
      int a = _nodes.FirstIndexOf(edge.A);
      int b = _nodes.FirstIndexOf(edge.B);
      _moves = new MoveData[]
      {
        new MoveData(a, point, _nodes[a].Box),
        new MoveData(b, point, _nodes[b].Box),
      };
    }

    void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (_moves is not null)
        {
          var pt = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
          // The offset is measured from the original press point, and every entry shares that
          // point. Pressing at (10,10) and moving to (25,4) places each box at its initial box
          // moved by (15,-6). Because each box is recomputed from its initial state, repeated
          // moves do not accumulate error.
          var dx = pt.X - _moves[0].Down.X;
          var dy = pt.Y - _moves[0].Down.Y;

          foreach (var item in _moves)
          {
            _nodes[item.Index].Box = item.Initial.Move(dx, dy);
          }

          Invalidate();

          e.Handled = true;
          return;
        }
      }
    }
    void MouseUpHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (_moves is not null)
        {
          // Ending the drag keeps the nodes where the last move put them.
          _moves = null;
          e.Handled = true;
          return;
        }
      }
    }
    
    /// <summary>
    /// Nodes take priority over edges because ElementAt tests nodes first and returns on the first
    /// node hit.
    /// </summary>
    void HoverHandler(object sender, MouseHoverEventArgs e)
    {
      if (ElementAt(e.ContentPoint, out int nodeIndex, out int edgeIndex))
      {
        if (nodeIndex >= 0)
        {
          HoverNode(_nodes[nodeIndex]);
          return;
        }

        if (edgeIndex >= 0)
        {
          HoverEdge(_edges![edgeIndex]);
        }
      }
    }
    void HoverNode(DependencyGraph.Node node)
    {
      // A node that appears among its own recipients is reported as part of a loop.
      var cyclical = node.IsRecipient(node);
      if (node.Origin)
      {
        const string title = "Dependency Origin";
        var icon = AbstractIcon.FromName("FileDependencyOrigin");
        var message = "This graph is constructed from only those dependencies" + Environment.NewLine +
                      "which are visible from the origin. Any files which depend" + Environment.NewLine +
                      "on this origin are not shown." + Environment.NewLine +
                      Environment.NewLine +
                      node.File;

        if (cyclical)
          message += Environment.NewLine + Environment.NewLine +
                     "This file is part of a dependency loop. This loop" + Environment.NewLine +
                     "must be broken before dependencies can work again.";


        Frame.Show(icon, title, message, false, cyclical);
        return;
      }
      else
      {
        const string title = "File Dependency";
        var icon = AbstractIcon.FromName("FileDependencySource");
        var message = "This file is a dependency of the origin. That means" + Environment.NewLine +
                      "the origin requires this file to exist so it can harvest" + Environment.NewLine +
                      "the required data from it." + Environment.NewLine +
                      Environment.NewLine +
                      node.File;

        if (cyclical)
          message += Environment.NewLine + Environment.NewLine +
                     "This file is part of a dependency loop. This loop" + Environment.NewLine +
                     "must be broken before dependencies can work again.";


        Frame.Show(icon, title, message, false, cyclical);
      }
    }
    /// <summary>
    /// An edge from A to B is described as B depending on A. For a bidirectional edge the message
    /// is replaced entirely. For any other edge the loop warning is appended only when the edge is
    /// cyclical.
    /// </summary>
    void HoverEdge(Edge edge)
    {
      const string title = "File Dependency Relation";
      var a = Path.GetFileName(edge.A.File);
      var b = Path.GetFileName(edge.B.File);
      var message = $"Represents a dependency of '{b}' on '{a}'." + Environment.NewLine +
                    $"That is, data flows from {a} to {b}.";

      if (edge.Bidirectional)
      {
        message = "Represents a bidirectional dependency between files" + Environment.NewLine +
                 $"'{b}' and '{a}'." + Environment.NewLine +
                  Environment.NewLine +
                  "Bidirectional causality is not allowed and must" + Environment.NewLine +
                  "be broken before dependencies can work again.";
      }
      else if (edge.Cyclical)
      {
        message += Environment.NewLine + Environment.NewLine +
                   "This dependency relation is part of a closed loop." + Environment.NewLine +
                   "This loop must be broken before dependencies can work again.";
      }


      Frame.Show(AbstractIcon.FromName("FileDependencyConnection"), title, message, false, edge.Cyclical);
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Nodes are scanned from last to first because DrawNodes paints them in array order, so the
    /// box drawn on top wins. Only when no box contains the point are edges tested. The distance
    /// from each edge's line to the point is offered to a MinimumSearch built with (0.0, 5.0), and
    /// an edge is reported only if the search yields an instance.
    /// </summary>
    bool ElementAt(PointF location, out int nodeIndex, out int edgeIndex)
    {
      nodeIndex = -1;
      edgeIndex = -1;

      for (int i = _nodes.Length - 1; i >= 0; --i)
      {
        if (_nodes[i].Box.Contains(location))
        {
          nodeIndex = i;
          return true;
        }

      }

      // _edges comes from the last paint, so edge hits match what is currently on screen.
      var edges = _edges!;
      var tracker = new Maths.MinimumSearch<int>((0.0, 5.0));

      for (int i = edges.Length - 1; i >= 0; --i)
      {
        var pt = edges[i].Line.ClosestPoint(location, true);
        tracker.Consider(pt.Distance(location), i);
      }

      if (tracker.HasInstance)
      {
        edgeIndex = tracker.Instance;
        return true;
      }

      return false;
    }

    #endregion

    #region Drawing

    /// <summary>
    /// Edges are drawn before nodes so the boxes cover the arrow ends. DrawEdges also refreshes
    /// _edges for hit testing.
    /// </summary>
    void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      DrawWindowSelectionFill();
      DrawGrid(e.Graphics.ContentContext);
      DrawEdges(e.Graphics.ContentContext, Editor.Instance.Canvas.Skin);
      DrawNodes(e.Graphics.ContentContext, Editor.Instance.Canvas.Skin);
      DrawWindowSelectionEdge();
    }
    void DrawGrid(Context context)
    {
      // The grid covers the visible frame from the origin, with 100 by 100 spacing.
      _grid.Setup(VisibleFrame, PointF.Empty, new SizeF(100, 100));
      _grid.Draw(context, GridElements.Axes | GridElements.Lines);
    }
    /// <summary>
    /// Each node and each of its recipients yield one edge. A mutual pair would otherwise be drawn
    /// twice, so only the pass where A.File sorts ordinally at or after B.File is kept, with a
    /// double-headed arrow. For example, with "b.gh" and "a.gh" depending on each other, the pass
    /// from "b.gh" is drawn and the pass from "a.gh" is skipped. Cyclical edges use the skin's
    /// error colour.
    /// </summary>
    void DrawEdges(Context context, Skin skin)
    {
      var edges = new List<Edge>();
      foreach (var nodeA in _nodes)
      {
        foreach (var nodeB in nodeA.Recipients)
        {
          Topology(nodeA, nodeB, out bool bidirectional, out bool cyclical);
          if (!bidirectional || string.CompareOrdinal(nodeA.File, nodeB.File) >= 0)
          {
            var line = Connection(nodeA.Box, nodeB.Box, bidirectional);
            using (var pen = new Pen(
              (cyclical) 
                ? skin.Messaging.Error 
                : skin.Wires[WireKind.Item].Normal, 3.0F))
            {
              // The stored line is the one drawn, so hit testing matches the visible arrow.
              edges.Add(new Edge(nodeA, nodeB, line, bidirectional, cyclical));
              if (bidirectional)
                context.Graphics.DrawArrowBi(pen, line, 4.0F);
              else
                context.Graphics.DrawArrow(pen, line, 4.0F);
            }
          }
        }
      }

      _edges = edges.ToArray();
    }
    /// <summary>
    /// The origin always uses the Normal shades and the Grasshopper 2 icon, whatever its Type.
    /// Other nodes use the Hidden shades and an icon chosen by Type. The Selected variants of each
    /// shade are used whenever the node's file is in _selection.
    /// </summary>
    void DrawNodes(Context context, Skin skin)
    {
      foreach (var node in _nodes)
      {
        var shape = new SlabF(node.Box, skin.Shape.Thickness, skin.Shape.Corners);
        Shade shade;
        IIcon icon;

        if (node.Origin)
        {
          icon = _grasshopper2Type;
          if (_selection.Contains(node.File))
            shade = skin.Shades[ShadeKind.NormalSelected];
          else
            shade = skin.Shades[ShadeKind.Normal];
        }
        else
        {
          if (_selection.Contains(node.File))
            shade = skin.Shades[ShadeKind.HiddenSelected];
          else
            shade = skin.Shades[ShadeKind.Hidden];

          switch (node.Type)
          {
            case DependencyGraph.NodeFileType.Unknown:
              icon = _unknownType;
              break;
            
            case DependencyGraph.NodeFileType.Grasshopper1:
              icon = _grasshopper1Type;
              break;

            case DependencyGraph.NodeFileType.Grasshopper2:
              icon = _grasshopper2Type;
              break;

            case DependencyGraph.NodeFileType.GrasshopperData:
              icon = _grasshopperDType;
              break;


            case DependencyGraph.NodeFileType.RhinoModel:
              icon = _privizamType;
              break;

            case DependencyGraph.NodeFileType.GenericModel:
              icon = _other3dType;
              break;

            case DependencyGraph.NodeFileType.Text:
              icon = _textType;
              break;

            default:
              icon = _unknownType;
              break;
          }
        }

        context.Graphics.DrawShape(shape, shade);

        // The first 28 units of the apex hold a 24 by 24 icon, and the rest holds the centred file
        // name.
        shape.Apex.SplitHorizontal(shape.Apex.Left + 28F, out var iconBox, out var textBox);
        var ctx = new IconContext(context, RectangleF.FromCenter(iconBox.Center, new SizeF(24, 24)), shade.Apex);
        icon.Draw(ctx);

        context.Graphics.DrawCenteredText(textBox.Center, StandardFonts.Sans(), shade.Text, Path.GetFileName(node.File));
      }
    }

    /// <summary>
    /// The callers pass b taken from a's Recipients. The edge is bidirectional when
    /// b.IsDirectRecipient(a) holds, and cyclical whenever it is bidirectional or b.IsRecipient(a)
    /// holds.
    /// </summary>
    static void Topology(DependencyGraph.Node a, DependencyGraph.Node b, out bool bidirectional, out bool cyclical)
    {
      bidirectional = b.IsDirectRecipient(a); cyclical = bidirectional || b.IsRecipient(a);
    }
    static LineF Connection(RectangleF boxA, RectangleF boxB, bool bidirectional)
    {
      boxA = boxA.AdjustSides(-2.0F);
      boxB = boxB.AdjustSides(-2.0F);

      // Three alternating closest-point steps settle on facing points on the two shrunken boxes.
      // The line runs from A towards B.
      var pt1 = boxB.ClosestPointOn(boxA.Center);
      var pt2 = boxA.ClosestPointOn(pt1);
      pt1 = boxB.ClosestPointOn(pt2);

      var line = new LineF(pt2, pt1);
      // qt is 7 units expressed as a fraction of the line's length. With a length of 70, qt is
      // 0.1. A one-way line then spans from -0.1 to 0.9, starting 7 units behind A's point and
      // ending 7 short of B's. A two-way line spans from 0.1 to 0.9, which leaves a 7-unit gap at
      // each end.
      var qt = 7 / line.Length;
      if (bidirectional)
        line = new LineF(line.PointAt(qt), line.PointAt(1 - qt));
      else
        line = new LineF(line.PointAt(-qt),  line.PointAt(1 - qt));

      return line;
    }

    #endregion

    #region Data structures
    
    /// <summary>
    /// A snapshot of one arrow from the last paint: A is the node whose recipients contain B.
    /// </summary>
    readonly struct Edge
    {
      public readonly LineF Line;
      public readonly bool Cyclical;
      public readonly bool Bidirectional;
      public readonly DependencyGraph.Node A, B;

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
    /// Down is the press point in content coordinates, and Initial is the node's box at press time.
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

    #endregion
  }
}
