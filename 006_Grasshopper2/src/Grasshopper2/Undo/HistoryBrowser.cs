/*
 * Shows an undo History as a pannable, zoomable tree of Lump objects and lets the user undo, redo
 * and, in danger mode, restructure it. The History setter subscribes to the history's events and
 * rebuilds Root. Those events either redraw at once or set _dirty, so that DrawHandler rebuilds
 * and repositions the tree before it paints. Mouse, key and context-menu handlers map control
 * coordinates to content coordinates, find the Lump under the pointer and call History methods;
 * selecting, deleting and drag-moving only act while DangerMode is on. Two undo states can be
 * picked as Diff A and Diff B, and once both are set a separate window compares copies of the
 * document rolled to each state.
 */
using System;
using Rhino.UI;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Sparkles;
using Grasshopper2.UI.Tooltip;
using GrasshopperIO;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Undo
{
  public sealed class HistoryBrowser : FlexControl
  {
    /// <summary>
    /// Sets the view limits and wires the drawing and input handlers; the canvas constructor chains
    /// to this one.
    /// </summary>
    private HistoryBrowser ()
    {
      // Zoom is clamped between a tenth of natural size and four times natural size.
      AllowPan      = true;
      AllowZoom     = true;
      MinimumZoom   = 0.1f;
      MaximumZoom   = 4.0f;

      ResizeBehaviour = ContentResizeBehaviour.RetainCentre;
      
      // Handlers of a C# event run in the order they were added, so CenterRootHandler sets the
      // projection before DrawHandler paints the first frame.
      Draw           += CenterRootHandler;
      Draw           += DrawHandler;
      MouseDown      += MouseDownHandler;
      MouseMove      += MouseMoveHandler;
      MouseUp        += MouseUpHandler;
      MouseDwell     += MouseDwellHandler;
      PopulateContextMenu += MenuHandler;
      WindowSelection += WindowSelectHandler;
      KeyDown        += KeyDownHandler;
    }
    /// <summary>
    /// Takes the history from the canvas's current document and follows it whenever the canvas
    /// switches documents.
    /// </summary>
    public HistoryBrowser (Grasshopper2.UI.Canvas.Canvas canvas) : this ()
    {
      Canvas         = canvas ?? throw new ArgumentNullException (nameof (canvas));
      History        = canvas.Document.Undo;

      // Reassigning History here rebinds the event subscriptions and rebuilds Root for the new
      // document's undo tree.
      Canvas.DocumentChanged += (sender, e) =>
      {
        History = Canvas.Document.Undo;
      };
    }
    /// <summary>
    /// With this constructor Canvas stays null, so CreateDiffDocument hands back empty inert
    /// documents for both diff slots.
    /// </summary>
    public HistoryBrowser (Undo.History history) 
    { 
      History  = history ?? throw new ArgumentNullException(nameof(history)); 
    }

    protected override void CreateFloatingButtons ()
    {
      // Turning danger mode on first asks History.ProceedWithModification; if that declines, the
      // mode stays off and the click still counts as handled.
      FloatingButtons.Add (FloatingPosition.TopRight, "Danger Mode", "Toggle danger mode to edit the structure of the history tree directly.", OpenColor.Orange7, AbstractIcon.FromName ("DangerSmall"), (_, __) => 
      {
        if (!DangerMode)
          if (!Undo.History.ProceedWithModification ())
            return Response.Handled;

        DangerMode = !DangerMode;

        // Leaving danger mode clears the selection, because selection is only usable while the
        // mode is on.
        if (!DangerMode)
          Root.DeselectAll ();

        return Response.Handled;
      });
    }

    public Grasshopper2.UI.Canvas.Canvas  Canvas     { get; }
    /// <summary>
    /// The setter moves all six event subscriptions from the old history to the new one, then
    /// rebuilds the Lump tree and redraws.
    /// </summary>
    public History        History
    {
      get => _history;
      private set
      {
        // Returning early for the same history stops the handlers from being subscribed twice.
        if (_history == value) return;

        if (_history != null)
        {
          _history.Undone      -= UndoneHandler;
          _history.Redone      -= RedoneHandler;
          _history.Modified    -= ModifiedHandler;
          _history.NodeMoved   -= NodeMovedHandler;
          _history.NodeMerged  -= NodeMergedHandler;
          _history.NodeRemoved -= NodeDeletedHandler;

          _history              = null;
        }

        _history                = value;
        
        if (_history != null)
        {
          _history.Undone      += UndoneHandler;
          _history.Redone      += RedoneHandler;
          _history.Modified    += ModifiedHandler;
          _history.NodeMoved   += NodeMovedHandler;
          _history.NodeMerged  += NodeMergedHandler;
          _history.NodeRemoved += NodeDeletedHandler;

          // Root wraps the history's root node and has no parent Lump; UpdatePositions then lays
          // out the whole tree.
          Root                  = new Lump (null, _history.Root);
        }
        else
          Root                  = new Lump (null, new Node (_history));

        Root.UpdatePositions  ();
        Invalidate            ();
      }
    }

    private Lump              Root          { get; set; }
    /// <summary>
    /// Changing the mode retargets the background warning animation, recolours the floating button
    /// and redraws.
    /// </summary>
    public bool DangerMode
    {
      get => _danger;
      set
      {
        if (_danger == value) return;
        _danger = value;

        if (value)
        {
          // The += sets the animation target; DrawHandler uses the animated value to blend the
          // background from the system control colour towards yellow, from 0 for off to 1 for
          // fully on.
          _dangerUx          += 1.0f;
          FloatingButtons["Danger Mode"]?.ModifyColour(OpenColor.Gray7);
        }
        else
        {
          _dangerUx          += 0.0f;
          FloatingButtons["Danger Mode"]?.ModifyColour (OpenColor.Orange7);
        }
                
        Invalidate ();
      }
    }

    private History  _history;
    private bool     _danger;

    /// <summary>
    /// Begins finished at 0, so the background starts with no warning tint.
    /// </summary>
    private Animated<float> _dangerUx     = Animators.Finished (0.0f, Duration.Normal, Motion.Linear);

    #region Eventing

    private void UndoneHandler      (object sender, UndoEventArgs e) => Invalidate ();
    private void RedoneHandler      (object sender, UndoEventArgs e) => Invalidate ();
    /// <summary>
    /// A change to the tree structure is not rebuilt here; _dirty makes the next DrawHandler call
    /// update the hierarchy and positions.
    /// </summary>
    private void ModifiedHandler    (object sender, UndoEventArgs e) { _dirty = true; Invalidate (); }
    /// <summary>
    /// Collects every current lump with CompleteHierarchy and passes that list to UpdateHierarchy,
    /// whereas the delete and merge handlers call UpdateHierarchy with no list.
    /// </summary>
    private void NodeMovedHandler   (object sender, UndoNodeMovedEventArgs e)
    {
      var lumps = new List<Lump> ();
      Root?.CompleteHierarchy (lumps);
      Root?.UpdateHierarchy (lumps);
    }
    private void NodeDeletedHandler (object sender, UndoNodeEventArgs e)        => Root?.UpdateHierarchy ();
    private void NodeMergedHandler  (object sender, UndoNodeEventArgs e)        => Root?.UpdateHierarchy ();

    private void KeyDownHandler     (object sender, KeyEventArgs e)
    {
      // Every key press is marked handled, including keys that match no case below.
      e.Handled = true;
      bool mac      = Rhino.Runtime.HostUtils.RunningOnOSX;

      // The command modifier is Cmd (Application) on macOS and Control elsewhere.
      var modifiers = (Keys) (mac ? Keys.Application : Keys.Control);

      if (e.Modifiers  == modifiers)
      {
        switch (e.Key)
        {
          case Keys.Z:
            History?.Undo ();
            return;
          case Keys.Y:
            // On macOS Cmd+Y does nothing; redo there is Cmd+Shift+Z, handled in the next branch.
            if (!mac)
              History?.Redo ();
            return;
          case Keys.A:
            SelectAll ();
            return;
          case Keys.D:
            DeselectAll ();
            return;
          case Keys.I:
            InvertSelection ();
            return;
          case Keys.M:
            MergeSelection ();
            return;
          case Keys.P:
            PruneSelection ();
            return;
        }
      }
      else if (mac && (int) e.Modifiers == ((int) modifiers + (int) Keys.Shift))
      {
        // The modifier test here adds the Shift flag to the Cmd flag, so only Cmd+Shift together
        // with Z redoes.
        if (e.Key == Keys.Z)
          History?.Redo ();
      }
      else if ((int) e.Modifiers == 0)
      {
        // Unmodified keys: Delete or Backspace deletes the selection, Up or Home goes to the root,
        // Down or End goes to the pivot.
        switch (e.Key)
        {
          case Keys.Delete:
          case Keys.Backspace:
            DeleteSelection ();
            return;
          case Keys.Up:
          case Keys.Home:
            NavigateToRoot ();
            return;
          case Keys.End:
          case Keys.Down:
            NavigateToPivot ();
            return;
        }
      }
    }

    /// <summary>
    /// Builds the context menu from what lies under the pointer: empty space, the root node or an
    /// ordinary node; Diff A and Diff B are added for both node cases.
    /// </summary>
    private void MenuHandler (object sender, PopulateContextMenuEventArgs e)
    {
      var point = Map (e.MouseEvent.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      var lump  = FindLump (point);

      // Danger-only items stay in the menu but are disabled, with a tooltip giving the reason.
      void RequireDangerMode (MenuItem item)
      {
        if (!DangerMode)
        {
          item.Enabled = false;
          item.ToolTip = "Feature not available unless 'Danger Mode' is enabled.";
        }
      }

      // Empty space gets the selection commands only, and it returns before the diff items, which
      // need a node.
      if (lump == null)
      {
        var selAll   = e.Menu.AddItem (Cmd.Create ("Select All",       "Select all nodes.",                                        (a, b) => SelectAll ()));
        var selNone  = e.Menu.AddItem (Cmd.Create ("Deselect All",     "Deselect all nodes.",                                      (a, b) => DeselectAll ()));
        var selInv   = e.Menu.AddItem (Cmd.Create ("Invert Selection", "Toggle the selected state of all nodes.",                  (a, b) => InvertSelection ()));
        e.Menu.AddSeparator ();
        var prune    = e.Menu.AddItem (Cmd.Create ("Prune Selection",  "Remove all dangling undo branches from all selected nodes.",(a, b) => PruneSelection ()));
        var merge    = e.Menu.AddItem (Cmd.Create ("Merge Selection",  "Try and merge all selected nodes into as few combined nodes as possible.",   (a, b) => MergeSelection ()));

        // The shortcut labels always show Control, even on macOS where KeyDownHandler listens for
        // Cmd.
        selAll.Shortcut     = Keys.Control | Keys.A;
        selNone.Shortcut    = Keys.Control | Keys.D;
        selInv.Shortcut     = Keys.Control | Keys.I;
        prune.Shortcut      = Keys.Control | Keys.P;
        merge.Shortcut      = Keys.Control | Keys.M;

        RequireDangerMode (selAll);
        RequireDangerMode (selNone);
        RequireDangerMode (selInv);
        RequireDangerMode (prune);
        RequireDangerMode (merge);
        return;
      }
      else if (lump.Node.IsRoot)
      {
        // The root node can only be undone to, since it carries no record of its own.
        e.Menu.AddItem (Cmd.Create ("Undo To Here", "Undo all records up to this node.", (arg1, arg2) => History.Undo (lump.Node)));
        e.Menu.AddSeparator ();

        var prune = e.Menu.AddItem (Cmd.Create ("Prune All", "Remove all dangling undo branches in the entire history.", (arg1, arg2) => History?.Prune (lump.Node, true)));
        RequireDangerMode (prune);
      }
      else
      {
        // A node whose record is in the Redo state is reached by undoing to it; any other node is
        // reached by redoing to it.
        if (lump.Node.Record.State == Undo.State.Redo)
          e.Menu.AddItem (Cmd.Create ("Restore To Here", "Undo and redo all records between the current position and this node.", (a, __) => History.Undo (lump.Node)));
        else
          e.Menu.AddItem (Cmd.Create ("Restore To Here", "Undo and redo all records between the current position and this node.", (a, __) => History.Redo (lump.Node)));

        e.Menu.AddSeparator ();

        var prune = e.Menu.AddItem (Cmd.Create ("Prune", "Remove all dangling undo branches attached to this node.", (arg1, arg2) => History?.Prune (lump.Node)));
        // Pruning is offered only when the node has more than one child, meaning that at least one
        // branch hangs beside the main one.
        prune.Enabled = lump.Node.ChildIds.Length > 1;

        RequireDangerMode (prune);
      }

      // Each item is shown checked when this node already fills that slot, so picking it again
      // clears the slot.
      e.Menu.AddItem (Cmd.CreateCheck ("Diff A", "Load this undo state into the A slot of the difference viewer.", DiffIdA == lump.Node.Id, (a, __) => LoadDifferenceA (lump.Node)));
      e.Menu.AddItem (Cmd.CreateCheck ("Diff B", "Load this undo state into the B slot of the difference viewer.", DiffIdB == lump.Node.Id, (a, __) => LoadDifferenceB (lump.Node)));
    }

    /// <summary>
    /// Shows a tooltip frame for the lump under the pointer, holding the record's kind, its action
    /// count and a numbered list of action names.
    /// </summary>
    private void MouseDwellHandler (object sender, MouseDwellEventArgs e)
    {
      var lump = Root.FindLumpAt (e.ContentPoint);
      
      string RecordMessage (string noun)
      {
        int count = lump.Node.Record.Count;

        return count switch
        {
          0 => $"{noun} record containing no actions.",
          1 => $"{noun} record containing 1 action.",
          _ => $"{noun} record containing {count} actions."
        };
      }

      // RecordMessage is declared above this check but only called after it, so it never reads a
      // null lump.
      if (lump == null)
        return;

      if (lump.Node.IsRoot)
      {
        Frame.Show (StandardIcons.ModifierGraft (), "Undo History Root", "Every undo history contains a root element which cannot be undone or redone.");
        return;
      }
      else
      {
        IIcon       icon;
        string      header;
        string      body;

        if (lump.Node.Record.State == Undo.State.Redo)
        {
          icon    = AbstractIcon.FromName ("Undo");
          header  = "Undo Record";
          body    = RecordMessage ("An undo");
        }
        else
        {
          icon    = AbstractIcon.FromName ("Redo");
          header  = "Redo Record";
          body    = RecordMessage ("A redo");
        }

        // Nodes off the primary path get an extra sentence saying that only this browser can reach
        // them.
        if (!Root.Node.IsPrimaryNode (lump.Node))
          body += Environment.NewLine + "This node does not lie on the central finite curve and cannot be reached via regular Undo and Redo commands. It can only be accessed via this browser.";

        var lines = new List<LazyStrings> ();

        for (int i = 0; i < lump.Node.Record.Count; i++)
        {
          if (lines.Count >= 10)
          {
            lines.Add (new LazyStrings ("…"));
            break;
          }

          var name = "unnamed action";
          // The name shown is the action type's UiNameAttribute, or "unnamed action" when the type
          // has none.
          var attr = lump.Node.Record[i].GetType ().GetCustomAttribute<UiNameAttribute> ();

          if (attr != null)
            name = attr.Name;

          lines.Add (new LazyStrings ($"{i + 1}: " + name));
        }

        Frame.Show (icon, header, body, lines.ToArray ());
      }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Applies a finished rubber-band selection to the lumps it covers, only in danger mode.
    /// </summary>
    private void WindowSelectHandler (object sender, WindowSelectionEventArgs e)
    {
      if (!DangerMode)
        return;

      var lumps = new List<Lump> ();

      // A crossing box also takes lumps it only touches, while a window box takes only the lumps
      // inside it.
      if (e.Window.IsCrossing)
        Root?.FindLumpsInCrossingBox (e.Window.Box, lumps);
      else
        Root?.FindLumpsInWindowBox (e.Window.Box, lumps);

      var mode  = e.SelectionMode ();

      switch (mode)
      {
        case SelectionMode.Include:
          foreach (var lump in lumps)
            lump.Selected = true;
          break;
        case SelectionMode.Exclude:
          foreach (var lump in lumps)
            lump.Selected = false;
          break;
        case SelectionMode.Inverse:
          foreach (var lump in lumps)
            lump.Selected = !lump.Selected;
          break;
        // Promote replaces the old selection with the lumps in the box, while Include, Exclude and
        // Inverse change only those lumps.
        case SelectionMode.Promote:
          Root?.DeselectAll ();
          foreach (var lump in lumps)
            lump.Selected = true;
          break;
      }

      Invalidate ();
    }

    /// <summary>
    /// Runs on the first draw only, since it removes itself, and places the content origin near the
    /// top of the view.
    /// </summary>
    private void CenterRootHandler (object sender, EventArgs e)
    {
      Draw -= CenterRootHandler;
      // For a control 400 high, the centre point becomes (0, 60), which is 15 percent of the
      // height.
      Projection = Projection.SetCentre (new PointF (0, (int) (Height * 0.15f)), VisibleFrame);
    }

    /// <summary>
    /// Only the primary button is handled, and the point is converted to content coordinates before
    /// the lump lookup.
    /// </summary>
    private void MouseDownHandler (object sender, MouseEventArgs e)
    {
      var point  = Map (e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      var lump   = Root.FindLumpAt (point);

      if (e.Buttons == MouseButtons.Primary)
        MouseDownHandlerPrimary (point, lump);
    }
    private void MouseDownHandlerPrimary (PointF point, Lump lump)
    {
      if (DangerMode)
      {
        // A click on empty space starts a window selection. A plain click (Promote) clears the old
        // selection first, so a plain drag replaces it; modifier clicks keep it.
        var mode    = this.SelectionMode ();

        if (lump == null)
        {
          if (mode == SelectionMode.Promote)
            Root?.DeselectAll ();

          BeginWindowSelect ();
          Invalidate ();
          return;
        }
      }

      if (lump != null)
      {
        // In danger mode a click on a lump changes its selection using the modifier-dependent
        // SelectionMode.
        if (DangerMode && lump.Bounds.Contains (point, 0.0f))
        {
          switch (this.SelectionMode ())
          {
            case SelectionMode.Include:
              lump.Selected = true;
              break;
            case SelectionMode.Exclude:
              lump.Selected = false;
              break;
            case SelectionMode.Inverse:
              lump.Selected = !lump.Selected;
              break;
            case SelectionMode.Promote:
              // A plain click on an already selected lump keeps the whole selection, so several
              // lumps can be dragged together.
              if (!lump.Selected)
              {
                Root?.DeselectAll ();
                lump.Selected = true;
              }

              if (DangerMode)
              {
                _dragDown  = point;
                _dragMove  = point;

                // The drag set is rebuilt from the selection, and each lump's bounds are saved so
                // DrawDrag can draw ghost outlines.
                _dragLumps.Clear ();
                _dragBounds.Clear ();
                lump.SelectedLumps (_dragLumps, false, false);

                foreach (Lump selectedLump in _dragLumps)
                  _dragBounds.Add (selectedLump.Bounds);

                // The bounds of each dragged lump's secondary hierarchy are added too, so the
                // ghosts show everything that moves with it.
                foreach (Lump selectedLump in _dragLumps)
                {
                  var lumps = new List<Lump> ();
                  selectedLump.SecondaryHierarchy (lumps);
                  foreach (var secondaryLump in lumps)
                    _dragBounds.Add (secondaryLump.Bounds);
                }

                // Starts fading in the drag overlay that DrawDrag draws.
                _dragUx += 1.0f;
              }

              break;
          }
        }
      }

      Invalidate ();
    }

    private void MouseMoveHandler (object sender, MouseEventArgs e)
    {
      var point                 = Map (e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

      if (e.Buttons == MouseButtons.Primary)
        MouseMoveHandlerPrimary (point);
    }

    /// <summary>
    /// While lumps are being dragged, records the pointer and tracks which arrow, if any, is under
    /// it as the drop target.
    /// </summary>
    private void MouseMoveHandlerPrimary (PointF point)
    {
      if (DangerMode)
      {
        if (_dragLumps.Count > 0)
        {
          _dragMove   = point;
          // Moving off every arrow clears the target, so releasing there moves nothing.
          if (Root.FindArrowAt (point, out var arrow))
            MouseMoveHandlerArrow (arrow);
          else
            _dragArrow = default;
          Invalidate ();
        }
      }
    }
    /// <summary>
    /// Accepts an arrow as the drop target unless one of its ends is a dragged lump, since a node
    /// cannot be dropped next to itself.
    /// </summary>
    private void MouseMoveHandlerArrow ((Lump from, Lump towards, LineF line) arrow)
    {
      // Staying on the same arrow returns early, so the sparkle plays only once per new target.
      if (arrow.from == _dragArrow.from && arrow.towards == _dragArrow.towards)
        return;

      foreach (var lump in _dragLumps)
        if (arrow.from == lump || arrow.towards == lump)
        {
          _dragArrow = default;
          return;
        }

      // The accepted arrow is drawn in red by DrawNodes and receives a one-off edge sparkle.
      _dragArrow = arrow;
      AddSparkle (new EdgeSparkle (arrow.line.Start, arrow.line.End, true));
    }

    private void MouseUpHandler (object sender, MouseEventArgs e)
    {
      var point  = Map (e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

      if (e.Buttons == MouseButtons.Primary)
        MouseUpHandlerPrimary (point);
    }
    private void MouseUpHandlerPrimary (PointF point)
    {
      if (DangerMode)
      {
        // A drop happens only when the pointer ended over an accepted arrow. Move is called with
        // the state warning shown.
        if (_dragLumps.Count > 0 && _dragArrow.from != null)
        {
          // The nodes of all dragged lumps are moved as one group onto the target arrow, whose
          // towards end can be null.
          var oldParents                  = _dragLumps.ToArray ().Convert (l => l.Node);
          this.History?.Move (oldParents, (_dragArrow.from.Node, _dragArrow.towards?.Node), showStateWarning: true);
        }
      }

      // Drag state is cleared on every primary release, whether or not a move happened.
      _dragLumps.Clear   ();
      _dragBounds.Clear  ();
      _dragArrow  = default;
      _dragUx    += 0.0f;
    }

    // Animates the position of the "now" indicator line as it moves between primary nodes.
    private void AnimateTime (float newY)
    {
      // DrawTime calls this on every frame, so retargeting only on a changed value keeps the
      // animation from restarting each frame.
      if (_timeUx.Value1 != newY)
        _timeUx    += newY;
    }

    /// <summary>
    /// These selection commands do nothing outside danger mode, for menu, key and button callers
    /// alike.
    /// </summary>
    public void SelectAll           ()
    {
      if (DangerMode)
      {
        Root?.SelectAll ();
        Invalidate ();
      }
    }
    public void DeselectAll         ()
    {
      if (DangerMode)
      {
        Root?.DeselectAll ();
        Invalidate ();
      }
    }
    public void InvertSelection     ()
    {
      if (DangerMode)
      {
        Root?.InvertSelection ();
        Invalidate ();
      }
    }
    /// <summary>
    /// Removes every selected node from the history, children before their parents.
    /// </summary>
    public void DeleteSelection     ()
    {
      if (DangerMode)
      {
        var selected        = new List<Lump> ();
        // The search goes past unselected lumps and into non-primary children, so selected nodes
        // anywhere in the tree are found.
        Root?.SelectedLumps (selected, continuePastUnselected: true, includeNonPrimaryChildren: true);
        if (selected.Count == 0)
          return;

        // The negated comparison sorts by depth, deepest first; depths 1, 3 and 2 are removed in
        // the order 3, 2, 1.
        selected.Sort ((a, b) => -a.Node.Depth.CompareTo (b.Node.Depth));

        foreach (var lump in selected)
          History?.Remove (lump.Node);
      }
    }
    public void MergeSelection      ()
    {
      if (!DangerMode)
        return;
    }
    public void PruneSelection      ()
    {
      if (!DangerMode)
        return;
    }
    public void NavigateToRoot      ()
    {
      return;
    }
    public void NavigateToPivot     ()
    {
      return;
    }
    public void NavigateToEnd       ()
    {
      return;
    }

    #endregion

    private Lump FindLump (PointF point) => Root?.FindLumpAt (point);
    /// <summary>
    /// Finds the lump for a node by walking from the node up to the top ancestor and then down
    /// Root's children, one level per ancestor.
    /// </summary>
    private Lump FindLump (Node node)
    {
      if (node == null)
        return null;

      var lump  = Root;
      if (lump == null)
        return null;

      // For node C under B under root A, the stack ends up holding A on top, then B, then C.
      var stack = new Stack<Node> ();

      while (node != null)
      {
        stack.Push (node);
        node     = node.Parent;
      }

      // The top ancestor must be the node behind Root, or the node belongs to another tree and
      // null is returned.
      if (lump.Node != stack.Pop ())
        return null;

      // Each pop moves one level down through the direct children; a missing match at any level
      // returns null.
      while (true)
      {
        lump = FindLump (stack.Pop (), lump);
        if (lump == null)
          return null;

        if (stack.Count == 0)
          break;
      }

      return lump;
    }
    /// <summary>
    /// Searches only the direct children of root, comparing their nodes by reference, and returns
    /// null for any null or empty input.
    /// </summary>
    private Lump FindLump (Node node, Lump root)
    {
      if (node == null)
        return null;

      if (root == null)
        return null;

      if (root.Children == null)
        return null;

      if (root.Children.Length == 0)
        return null;

      for (int i = 0; i < root.Children.Length; i++)
        if (root.Children[i].Node == node)
          return root.Children[i];

      return null;
    }
    
    /// <summary>
    /// Setting a slot swaps the document in an open viewer; with no viewer open, the viewer opens
    /// once both slots are filled.
    /// </summary>
    private Guid DiffIdA
    {
      get => _diffA;
      set
      {
        if (_diffA == value) return;
        _diffA = value;

        if (_diffCanvas != null)
          _diffCanvas.ReplaceDocumentA (CreateDiffDocument (_diffA));
        else if (_diffA != Guid.Empty && _diffB != Guid.Empty)
          ShowDiffViewer ();
      }
    }
    private Guid DiffIdB
    {
      get => _diffB;
      set
      {
        if (_diffB == value) return;
        _diffB = value;

        if (_diffCanvas != null)
          _diffCanvas.ReplaceDocumentB (CreateDiffDocument (_diffB));
        else if (_diffA != Guid.Empty && _diffB != Guid.Empty)
          ShowDiffViewer ();
      }
    }
    /// <summary>
    /// A node may fill only one slot, so it is first removed from B; choosing a node already in A
    /// clears A.
    /// </summary>
    private void LoadDifferenceA (Node node)
    {
      // For example, with B holding node X and A empty, choosing Diff A on X clears B and then
      // sets A to X, and no viewer opens because B is now empty.
      if (DiffIdB == node.Id)
        DiffIdB = Guid.Empty;

      if (DiffIdA == node.Id)
        DiffIdA = Guid.Empty;
      else
        DiffIdA = node.Id;

      Invalidate ();
    }
    private void LoadDifferenceB (Node node)
    {
      if (DiffIdA == node.Id)
        DiffIdA = Guid.Empty;

      if (DiffIdB == node.Id)
        DiffIdB = Guid.Empty;
      else
        DiffIdB = node.Id;

      Invalidate ();
    }

    /// <summary>
    /// Builds a throwaway copy of the document rolled to the given undo node, so the live document
    /// and its history are left as they are.
    /// </summary>
    private Document CreateDiffDocument (Guid id)
    {
      var doc = Canvas?.Document;
      if (doc == null)
        return Document.NewInertDocument ();

      var node = doc.Undo.Find (id);
      if (node == null)
        return Document.NewInertDocument ();

      // Writing the document to bytes and reading it back gives an independent copy, whose history
      // is searched again by id.
      doc        = GrasshopperIO.IO.ReadStorableFromByteArray<Document> (GrasshopperIO.IO.WriteStorableToByteArray (doc));
      doc.State  = DocumentState.Inert;
      node       = doc.Undo.Find (id);

      if (node == null)
        return Document.NewInertDocument ();

      // The copy is rolled to the node by the same rule as Restore To Here: a node in the Redo
      // state is undone to, any other is redone to.
      if (node.Record.State == Undo.State.Redo)
        doc.Undo.Undo (node);
      else
        doc.Undo.Redo (node);

      return doc;
    }

    private Form _diffViewer;
    private DiffCanvas    _diffCanvas;
    private Guid _diffA;
    private Guid _diffB;

    /// <summary>
    /// Opens a single owned window; a second call does nothing while the window is open.
    /// </summary>
    public void ShowDiffViewer ()
    {
      if (_diffViewer != null)
        return;

      _diffViewer                     = new Form ()
      {
        Title       = "Undo History Differences",
        ShowInTaskbar = false,
        Minimizable   = false,
        Maximizable   = false,
        MinimumSize   = new Size (200, 200),
        ClientSize    = new Size (600, 500),
        Owner         = ParentWindow
      };

      var docA         = CreateDiffDocument (DiffIdA);
      var docB         = CreateDiffDocument (DiffIdB);
      _diffCanvas      = new DiffCanvas (docA, docB)
      {
        ShowSolverButton = true
      };

      _diffViewer.Content = _diffCanvas;

      // Closing clears both fields, so the next time both diff slots are set a new window opens.
      _diffViewer.Closing += (_, __) =>
      {
        _diffViewer = null;
        _diffCanvas = null;
      };

      _diffViewer.Show ();
    }

    #region Drawing

    /// <summary>
    /// Brings the tree layout up to date if the history was modified, then paints its layers back
    /// to front.
    /// </summary>
    private void DrawHandler (object sender, ControlDrawEventArgs e)
    {
      if (_dirty)
      {
        _dirty = false;
        Root?.UpdateHierarchy ();
        Root?.UpdatePositions ();
      }

      // The animated danger value blends the background from the control colour towards yellow.
      var warn        = this.Animate (_dangerUx);
      var backColor   = SystemColors.Control.MoveTo (OpenColor.Yellow5, warn);
      e.Graphics.Control.Clear (backColor);

      // Order of layers: grid, past/future band, selection fill, nodes, selection edge, and the
      // drag overlay on top.
      DrawGrid                  (e.Graphics.ContentContext);
      DrawTime                  (e.Graphics.ControlContext);
      DrawWindowSelectionFill ();
      DrawNodes                 (e.Graphics.ContentContext);
      DrawWindowSelectionEdge ();
      DrawDrag                  (e.Graphics.ContentContext);
    }

    private void DrawGrid (Context context)
    {
      var visible = VisibleFrame;

      if (visible.IsEmpty)
        return;

      // Grid lines every 40 content units, aligned to the content origin.
      var grid = OrthoGrid.Default;
      grid.Setup (visible, PointF.Empty, new SizeF (40, 40));
      grid.Draw (context, GridElements.Lines);
    }
    /// <summary>
    /// Puts a horizontal "now" line under the last lump of the primary chain whose record state
    /// matches the root's, and shades the past above it.
    /// </summary>
    private void DrawTime (Context context)
    {
      if (Height <= 0)
        return;

      // The walk follows primary children from Root and stops at the first child whose record
      // state differs, or at the end of the chain.
      var node = Root;
      while (true)
      {
        var next = node.PrimaryChild;
        if (next == null)
        {
          AnimateTime (node.Bounds.MiddleY);
          break;
        }

        if (node.Node.Record.State != next.Node.Record.State)
        {
          AnimateTime (node.Bounds.MiddleY);
          break;
        }

        node     = next;
      }

      // The animated content Y is mapped into control space; if it lies above the top edge,
      // nothing is drawn.
      var left        = new PointF (0, context.Animate (_timeUx));
      left            = Map (left, CoordinateSystem.Content, CoordinateSystem.Control);
      if (left.Y < 0)
        return;

      left.X          = 0;
      var right       = new PointF (Width, left.Y);

      var line        = new LineF (right, left);
      // The shaded area spans the full width, from the top down to the line, and is capped at the
      // control height.
      var area        = RectangleF.FromSides (0, 0, Width, Math.Min (Height, left.Y));
      context.Graphics.FillRectangle (SystemColors.ControlText.WithA (0.1f), area);
      context.Graphics.FillMotif (area, MotifFlavour.Lines, MotifStrength.Medium, SystemColors.ControlText.WithA (0.1f));
      context.Graphics.DrawInsideShadow (RectangleF.FromSides (0, 0, Width, left.Y), ShadowEdge.Bottom, ShadowSize.Long);
      context.Graphics.DrawLine (SystemColors.ControlText, 1.0f, line);

      var timeColor   = SystemColors.ControlText.WithA (0.6f);
      var timeFont    = StandardFonts.Sans (FontSize.Normal, 0);
      
      // Both labels sit at the left end of the line, "Past" above it and "Future" below it.
      context.Graphics.DrawAnchoredText (timeFont, timeColor, "Past", TextAnchor.LowerLeft, left.Move (1, 0));
      context.Graphics.DrawAnchoredText (timeFont, timeColor, "Future", TextAnchor.UpperLeft, left.Move (1, 0));
    }
    /// <summary>
    /// Lays out all lumps, draws the arrows, the red drop-target arrow, then the lumps with the two
    /// diff ids marked.
    /// </summary>
    private void DrawNodes (Context context)
    {
      var bounds = VisibleFrame.AdjustSides (10.0f);
      
      Root.Layout (context);
      Root.DrawArrows (context, bounds);

      if (_dragArrow.from != null)
        context.Graphics.DrawArrow (OpenColor.Red7, 3, _dragArrow.line, 3);

      Root.DrawLumps (context, bounds, DiffIdA, DiffIdB);
    }
    /// <summary>
    /// Draws the fading drag overlay and dashed ghost outlines of the dragged lumps, shifted by the
    /// pointer's offset.
    /// </summary>
    private void DrawDrag (Context context)
    {
      var   drag       = context.Animate (_dragUx);

      if (drag > 0)
      {
        Root.DrawDanglingArrows (context, VisibleFrame.AdjustSides (10), drag);

        // As the drag animation nears 1, a white wash up to half opacity covers the view to push
        // the tree into the background.
        var c1          = new Color (1, 1, 1, 0).MoveTo (new Color (1, 1, 1, 0.5f), drag);
        using var brush = new SolidBrush (c1);
        context.Graphics.FillRectangle (brush, context.Graphics.ClipBounds);
      }

      if (DangerMode)
      {
        if (_dragBounds.Count > 0)
        {
          float     offsetX    = _dragMove.X - _dragDown.X;
          float     offsetY    = _dragMove.Y - _dragDown.Y;

          // Ghosts are hidden until the pointer moves a full unit; from (100, 50) to (100.5, 50.4)
          // none are drawn.
          if (Math.Abs (offsetX) < 1.0f && Math.Abs (offsetY) < 1.0f)
            return;

          using var pen        = new Pen (SystemColors.ControlText, 1);
          using var brush      = new SolidBrush (SystemColors.ControlBackground.WithA (0.2f));
          pen.SetDash (2, 2);
          foreach (RectangleF bounds in _dragBounds)
          {
            using var path     = bounds.Move (offsetX, offsetY).ToRoundedRectangle (2);

            context.Graphics.FillPath (brush, path);
            context.Graphics.DrawPath (pen, path);
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// The drag overlay animation, the lumps being dragged and their saved bounds, which are
    /// shifted for the ghosts.
    /// </summary>
    Animated<float>      _dragUx         = Animators.Finished (0.0f);
    readonly List<Lump>  _dragLumps      = new List<Lump> ();
    readonly List<RectangleF>  _dragBounds       = new List<RectangleF> ();

    (Lump from, Lump towards, LineF line) _dragArrow;
    /// <summary>
    /// Where the drag started and where the pointer is now, both in content coordinates.
    /// </summary>
    PointF _dragDown;
    PointF _dragMove;

    /// <summary>
    /// Animated Y of the now line, starting at 500 content units and moving with a fast ease.
    /// </summary>
    Animated<float>      _timeUx         = Animators.Finished (500.0f, Duration.Fast, Motion.EaseInOut);

    /// <summary>
    /// Starts true so the first draw builds the hierarchy and positions; ModifiedHandler sets it
    /// again.
    /// </summary>
    bool _dirty = true;
  }

}
