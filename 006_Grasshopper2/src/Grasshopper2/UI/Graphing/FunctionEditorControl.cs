/*
 * Hosts a function-graph editor inside a flex canvas. A single FunctionEditorBase does the
 * drawing, hit testing, snapping and editing, and this control turns Eto input events into calls
 * on it. Changes reported by the base come back through event handlers that invalidate the control
 * and re-raise public events. Once BeginUndoTracking has run, those handlers also push duplicated
 * snapshots of all functions into an undo list. Undo and redo restore a snapshot through
 * ReplaceAll, and a flag keeps the change event this raises from being recorded again. New
 * functions come from a search popup, opened by typing or by the base's search callback, or from
 * dropping a type guid as text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Collections;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.UI.Icon;
using Rhino.Runtime;
using Grasshopper2.Eto.Forms;
using GrasshopperIO;
using Grasshopper2.Types.Functions;

namespace Grasshopper2.UI.Graphing
{
  public sealed class FunctionEditorControl : FlexControl
  {
    #region fields

    /// <summary>
    /// Holds the function list and all editing logic; every public property and management method
    /// here forwards to it.
    /// </summary>
    private readonly FunctionEditorBase _base;

    /// <summary>
    /// Null until BeginUndoTracking is called, and each history check tolerates null, so recording,
    /// undo and redo do nothing before then.
    /// </summary>
    private UndoList<FunctionUi[]> _history;
    /// <summary>
    /// True between BeginEdit and CompleteEdit, so the many FunctionsChanged events of one
    /// interactive edit don't each become an undo step; CompleteEdit then records a single
    /// snapshot.
    /// </summary>
    private bool _suspendRecording;
    /// <summary>
    /// Set only around ReplaceAll in ApplyHistoryState, so the change event that restoring raises
    /// doesn't replace the state just taken from the history.
    /// </summary>
    private bool _applyingHistory;

    /// <summary>
    /// Icon state 0 or 1 mirrors the matching snap flag, and the constructor and
    /// SnappingContextChanged keep it in sync.
    /// </summary>
    private readonly IIcon _gridSnapIcon = StandardIcons.GridSnap(SpecialColour.Foreground);
    private readonly IIcon _gripSnapIcon = StandardIcons.Magnet(SpecialColour.Foreground, Colors.Crimson);
    private readonly IIcon _treeGridIcon = AbstractIcon.FromName("FunctionEditorDetails");

    #endregion

    #region construction

    public FunctionEditorControl() : base()
    {
      // Panning and zooming by the flex control are turned off; pinch and scroll gestures are
      // routed to the base instead by the overrides below.
      AllowPan = false;
      AllowZoom = false;
      ResizeBehaviour = ContentResizeBehaviour.RetainOrigin;

      // Setup handlers and default objects
      _base = new FunctionEditorBase();

      // Sets the starting icon states, since SnappingContextChanged only reports later changes.
      _gridSnapIcon.MoveState(_base.SnapToGrid ? 1 : 0);
      _gripSnapIcon.MoveState(_base.SnapToGrips ? 1 : 0);

      _base.FunctionsChanged += (sender, e) =>
      {
        RecordFunctionEdit();
        Invalidate();
        FunctionsChanged?.Invoke(this, e);
      };

      _base.BeginEdit += (sender, e) => _suspendRecording = true;
      _base.CompleteEdit += (sender, e) =>
      {
        _suspendRecording = false;
        RecordFunctionEdit();
      };

      // Clearing on unload drops stored snapshot copies, but _history stays non-null, so recording
      // continues if the control is used again.
      UnLoad += (sender, e) => _history?.Clear();

      _base.DisplayChanged += (sender, e) =>
      {
        Invalidate();
        DisplayChanged?.Invoke(this, e);
      };

      _base.SnappingContextChanged += (sender, e) =>
      {
        _gridSnapIcon.MoveState(_base.SnapToGrid ? 1 : 0);
        _gripSnapIcon.MoveState(_base.SnapToGrips ? 1 : 0);
        Invalidate();
      };

      RegisterIResponsive(_base);

      // Wire up context menu callbacks
      _base.ShowMenu = menu => menu.Show(this);
      // Mouse.Position is in screen coordinates, which is what the popup expects, unlike the
      // control-space points used elsewhere.
      _base.ShowSearch = () => ShowFunctionSearch(Mouse.Position);
      

      Draw += DrawHandler;
      KeyDown += KeyDownHandler;
      TextInput += TextInputHandler;
      MouseDown += MouseDownHandler;

      MouseMove += MouseMoveHandler;
      MouseDwell += MouseDwellHandler;

      AllowDrop = true;
      DragEnter += DragEnterHandler;
      DragDrop += DragDropHandler;

      SizeChanged += SizeChangedHandler;
      WindowSelection += WindowSelectionHandler;
      PopulateContextMenu += PopulateMenuHandler;
    }

    protected override void OnPinchGesture (PointF cursor, float magnification)
    {
      _base.GestureZoom (cursor, magnification);
    }
    protected override void OnScrollGesture (SizeF motion)
    {
      _base.GesturePan (motion);
    }
    #endregion


    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      // The base returns null where no special cursor applies, which falls back to the default
      // arrow.
      Cursor = _base.CursorAt(e.Location) ?? Cursors.Default;
    }


    private void MouseDwellHandler(object sender, MouseDwellEventArgs e)
    {
      // An axis tooltip takes priority; only when none is shown does the element under the point
      // get a tooltip.
      if (_base.ShowAxisTooltipAt(e.ControlPoint))
        return;

      var (function, argument) = _base.ElementAt(e.ControlPoint);
      if (argument is not null)
      {
        if (argument.AsVector(out var vector))
        {
          // A grip without a Nomen is labelled by its index, e.g. "Curve: 3"; Nomen is optional
          // here, unlike on scalars below.
          string header = $"{function.Nomen.Name}: {vector.Nomen?.Name ?? vector.Index.ToString()}";
          string detail = vector.Nomen?.Info;
          if (string.IsNullOrWhiteSpace(detail))
            detail = _base.DescribeGrip(vector, function);

          // Coordinates print with at least one and up to eleven decimals, so 2 shows as "x=2.0"
          // and 0.125 as "x=0.125".
          Frame.Show(
            function.Icon,
            header,
            detail,
            new[] { new LazyStrings($"x={vector.Location.X:0.0##########}", null),
            new LazyStrings($"y={vector.Location.Y:0.0##########}", null) });

          return;
        }

        if (argument.AsScalar(out var scalar))
        {
          Frame.Show(
            function.Icon,
            $"{function.Nomen.Name}: {scalar.Nomen.Name}",
            scalar.Nomen.Info,
            _base.DescribeScalar(scalar));
          return;
        }
      }

      // Reached when nothing grip-like is under the point, or the argument is neither a vector nor
      // a scalar; the function-level tooltip then shows its notation.
      if (function is not null)
      {
        string notation = function.Function.Notation;
        if (string.IsNullOrEmpty(notation))
          notation = null;

        Frame.Show(
          function.Icon,
          $"{function.Nomen.Name} function.",
          function.Nomen.Info,
          new LazyStrings(notation));
      }
    }

    #region events

    public event EventHandler<FunctionsChangedEventArgs> FunctionsChanged;

    public event EventHandler<EventArgs> DisplayChanged;

    #endregion

    #region toolbar

    protected override void CreateFloatingButtons()
    {
      FloatingButtons.Add(
        FloatingPosition.TopLeft,
        "Grid Snap", "Snap to the visible grid units.",
        null,
        _gridSnapIcon, GridSnapClickHandler);

      FloatingButtons.Add(
        FloatingPosition.TopLeft,
        "Grip Snap", "Snap to the visible function grips.",
        null,
        _gripSnapIcon, GripSnapClickHandler);

      FloatingButtons.Add(
        FloatingPosition.TopRight,
        "Details", "Show the details panel containing all function grips.",
        null,
        _treeGridIcon, DetailsClickHandler);
    }

    private Response GridSnapClickHandler(FloatingButton button, MouseEventArgs e)
    {
      _base.SnapToGrid = !_base.SnapToGrid;
      // The snapping handlers will cause invalidation.
      return Response.Handled;
    }

    private Response GripSnapClickHandler(FloatingButton button, MouseEventArgs e)
    {
      _base.SnapToGrips = !_base.SnapToGrips;
      // The snapping handlers will cause invalidation.
      return Response.Handled;
    }

    private Response DetailsClickHandler(FloatingButton button, MouseEventArgs e)
    {
      // Opens a non-modal window that works on the same base, so edits made in the grid act on the
      // live functions; each click opens another window.
      var tree = new FunctionTreeGridView(_base);
      var form = new Form
      {
        Title = "Function Editor Detail View",
        Content = tree,
        Owner = ParentWindow,
        Width = 400,
        Height = 600
      };

      form.Show();
      return Response.Handled;
    }

    #endregion

    #region properties

    public bool AllowCreate
    {
      get => _base.AllowCreate;
      set => _base.AllowCreate = value;
    }
    public bool AllowDelete
    {
      get => _base.AllowDelete;
      set => _base.AllowDelete = value;
    }

    public GraphConstraints Constraints
    {
      get => _base.Constraints;
      set => _base.Constraints = value;
    }

    #endregion

    #region function management

    public void AdoptProjection(FrameF frame)
    {
      _base.AdoptProjection(frame);
    }
    public void SetFrameLimits(double x0, double x1, double y0, double y1)
    {
      _base.SetFrameLimits(x0, x1, y0, y1);
    }
    public void SetFrameLimits(double x0, double x1, double y0, double y1, bool markFresh)
    {
      _base.SetFrameLimits(x0, x1, y0, y1, markFresh);
    }

    public FrameF EditorFrame => _base.Frame;

    public FunctionUi this[int index] => _base[index];

    public int Count => _base.Count;

    public void Add(FunctionUi function)
    {
      // The base takes a collection, so a single function is wrapped in a one-element array.
      _base.Add(new [] { function });
    }

    public void Remove(FunctionUi function)
    {
      _base.Remove(function);
    }

    // Start undo tracking from current state.
    public void BeginUndoTracking()
    {
      // The current functions become the undo baseline; calling this again discards any earlier
      // history.
      _history = new UndoList<FunctionUi[]>(Snapshot());
    }

    /// <summary>
    /// Deep copies via IO.Duplicate, so later edits to the live functions can't alter a stored
    /// snapshot.
    /// </summary>
    private FunctionUi[] Snapshot() => _base.All.Select(IO.Duplicate).ToArray();

    private void RecordFunctionEdit()
    {
      if (_history is null || _applyingHistory || _suspendRecording)
        return;

      // Replaces the history's current state with a fresh copy of all functions after each
      // recorded edit.
      _history.Current = Snapshot();
    }

    // Replace functions without recording a new history state.
    private void ApplyHistoryState(FunctionUi[] state)
    {
      // The stored state is duplicated again before use, so the live functions never share objects
      // with the history and the same state can be restored repeatedly; selection is cleared on
      // the copies.
      var copies = new FunctionUi[state.Length];
      for (int i = 0; i < state.Length; i++)
      {
        var copy = IO.Duplicate(state[i]);
        copy.Selected = false;
        copies[i] = copy;
      }

      _applyingHistory = true;
      _base.ReplaceAll(copies);
      _applyingHistory = false;
      Invalidate();
    }

    private void Undo()
    {
      if (_history is null || !_history.CanUndo)
        return;

      _history.PerformUndo();
      ApplyHistoryState(_history.Current);
    }

    private void Redo()
    {
      if (_history is null || !_history.CanRedo)
        return;

      _history.PerformRedo();
      ApplyHistoryState(_history.Current);
    }

    #endregion

    #region local event handlers

    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      // Delete and Backspace remove the selection whatever modifiers are held.
      if (e.Key == Keys.Delete || e.Key == Keys.Backspace)
      {
        _base.DeleteSelection();
        e.Handled = true;
        return;
      }

      // Command on macOS, Control elsewhere; the modifiers must match exactly, so Control+Shift+Z
      // on Windows doesn't undo.
      var cmd = HostUtils.RunningOnOSX ? Keys.Application : Keys.Control;
      if (e.Key == Keys.Z && e.Modifiers == cmd)
      {
        Undo();
        e.Handled = true;
        return;
      }

      // Redo is Command+Shift+Z on macOS and Control+Y elsewhere; && binds tighter than ||, so
      // each platform test pairs with its own key check.
      if (HostUtils.RunningOnOSX && e.Key == Keys.Z && e.Modifiers == (cmd | Keys.Shift)
          || !HostUtils.RunningOnOSX && e.Key == Keys.Y && e.Modifiers == Keys.Control)
      {
        Redo();
        e.Handled = true;
        return;
      }
    }

    private void TextInputHandler(object sender, TextInputEventArgs e)
    {
      // Plain text typed (no modifier required) opens the function search.

      if (!AllowCreate || string.IsNullOrWhiteSpace(e.Text))
        return;

      e.Cancel = true; // Prevent the keystroke from also triggering shortcut handlers.

      // The popup is centred on the control, converted to screen coordinates.
      var pt = PointToScreen(new PointF(Width / 2f, Height / 2f));
      ShowFunctionSearch(pt, e.Text);
    }

    private void ShowFunctionSearch(PointF screenPoint, string initialText = null)
    {
      if (!AllowCreate)
        return;

      // The type picked in the popup is handed to the base, which creates and inserts the new
      // function.
      var popup = new FunctionSearchPopup(screenPoint, initialText, type => _base.InsertNewFunction(type))
      {
        Owner = ParentWindow
      };
      popup.Show();
    }

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      // Begin a window selection when only the left mouse button is pressed.
      if (e.Buttons == MouseButtons.Primary)
        BeginWindowSelect();
    }

    private void WindowSelectionHandler(object sender, WindowSelectionEventArgs e)
    {
      _base.WindowSelectionHandler(e);
    }

    private void PopulateMenuHandler(object sender, PopulateContextMenuEventArgs e)
    {
      _base.PopulateMenu(e.MouseEvent.Location, e.Menu);
    }

    private void SizeChangedHandler(object sender, EventArgs e)
    {
      // An empty inner area, such as before layout, is skipped so the frame boundary is never set
      // to zero size.
      var innerBounds = InnerBounds;
      if (innerBounds.IsEmpty)
        return;

      _base.SetFrameBoundary(innerBounds);
    }

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      // The flex control's selection-drawing callbacks are passed in so the base can render an
      // active window selection in the same pass.
      _base.Draw(e.Graphics.ControlContext, DrawWindowSelectionFill, DrawWindowSelectionEdge);
    }

    // Resolve a drag payload to a Function type, or null when the drop carries
    // anything else (Views, parameters, plain text, unrelated drags).
    private Type ResolveDropType(DataObject data)
    {
      // A drop must carry text that parses as a Guid, map through IO.ResolveType to a known type,
      // and that type must derive from Function; any failure yields null.
      if (!data.ContainsText)
        return null;

      if (!Guid.TryParse(data.Text, out var guid))
        return null;

      var type = IO.ResolveType(guid);
      if (type is null)
        return null;

      return type.IsKindOf(typeof(Function)) ? type : null;
    }

    private void DragEnterHandler(object sender, DragEventArgs e)
    {
      // Once creation is disabled, the drop is refused.
      e.Effects = DragEffects.None;
      if (!AllowCreate)
        return;

      e.Effects = DragEffects.None;
      // Only a link drag is accepted, and the effect is set only once the payload resolves to a
      // Function type.
      if (!e.AllowedEffects.HasFlag(DragEffects.Link))
        return;

      if (ResolveDropType(e.Data) is not null)
        e.Effects = DragEffects.Link;
    }

    private void DragDropHandler(object sender, DragEventArgs e)
    {
      // The drop resolves the type again instead of relying on DragEnter. AllowCreate is
      // checked here as well.
      if (!AllowCreate)
        return;

      var type = ResolveDropType(e.Data);
      if (type is null)
        return;

      // A successful drop inserts the function through the same path as the search popup.
      _base.InsertNewFunction(type);
    }

    #endregion 
  }
}
