using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using Rhino.Runtime;
using EtoFonts = Grasshopper2.Eto.Drawing.OsFonts;
using EtoColours = Grasshopper2.Eto.Drawing.OsColours;
using Point = Grasshopper2.Types.Constraints.Consol.Point;
using Arc = Grasshopper2.Types.Constraints.Consol.Arc;
using Circle = Grasshopper2.Types.Constraints.Consol.Circle;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;
using Line = Grasshopper2.Types.Constraints.Consol.Line;

namespace Grasshopper2.Types.Constraints {
  /// <summary>
  /// Lets a sketch be drawn on, dimensioned and constrained without touching the document,
  /// and hands back a finished sketch when asked.
  /// </summary>
  internal sealed class SketchCanvas : FlexControl {
    public SketchCanvas(Sketch sketch) {
      AllowPan = true;
      AllowZoom = true;
      AutoWindowSelect = false;
      ResizeBehaviour = ContentResizeBehaviour.RetainVisible;

      _session = new SketchSession(sketch);
      // Every committed edit, including undo and redo, passes through Edited, which prunes the
      // selection and tells the owner.
      _session.Changed += delegate {
        Edited();
      };
      // A preview changes what the canvas shows but records nothing, so it only refreshes and
      // tells the owner.
      _session.Previewed += delegate {
        Previewing();
      };
      _drafting = new SketchDrafting(_session.Options);
      // Solve results are marshalled back through the application's async invoke, so the session
      // is only ever changed on the UI thread. The age limit sets how long a newer pointer
      // position may keep replacing an unfinished solve.
      _dragSolves = new DragSolveQueue<SolveResult>(action => Application.Instance.AsyncInvoke(action), MaximumDragSolveAge);
      _dragSolves.Solved += DragSolved;
      _dragSolves.Failed += DragFailed;
      Draw += DrawHandler;
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseUp += MouseUpHandler;
      MouseLeave += MouseLeaveHandler;
      MouseDwell += MouseDwellHandler;
      MouseDoubleClick += MouseDoubleClickHandler;
      MouseDwellDelay = DefaultDwellDelay;
      KeyDown += KeyDownHandler;
      KeyUp += KeyUpHandler;
      WindowSelection += WindowSelectionHandler;
      SizeChanged += SizeChangedHandler;
    }

    /// <summary>Fires when the tool changes or something is selected.</summary>
    public event EventHandler? StateChanged;

    /// <summary>Fires whenever the sketch is edited.</summary>
    public event EventHandler? SketchChanged;

    /// <summary>Fires when a solve preview lands, so the owner can refresh what it derives from the sketch.</summary>
    public event EventHandler? Previewed;

    private void Previewing() {
      // The cache of applicable constraint kinds depends on the sketch and the selection, so it is
      // dropped whenever either may have changed.
      _available = null;
      Previewed?.Invoke(this, EventArgs.Empty);
      Invalidate();
    }

    private void OnStateChanged() {
      // The cache of applicable constraint kinds depends on the sketch and the selection, so it is
      // dropped here as well.
      _available = null;
      StateChanged?.Invoke(this, EventArgs.Empty);
      Invalidate();
    }

    public SolveOptions Options => _session.Options;

    public Sketch Sketch {
      get {
        // While a drag is under way its solves keep arriving from the queue, so the getter hands
        // back whatever preview has landed so far. Only outside a drag does it wait for the last
        // pending solve, so the returned sketch includes it.
        if (_drag == null) _dragSolves.Settle();
        return _session.Current;
      }
      set {
        // Pending solves are abandoned rather than settled: a solve that began on the old sketch
        // must never land on top of the replacement.
        _dragSolves.Abandon();
        // A half-cut corner belongs to the old sketch, and so do the selection, the tagged markers
        // and the placed drafting points. All of them are dropped before the new sketch is shown.
        _corner = null;
        _session.Reset(value);
        _selection.Clear();
        _selectedMarkers.Clear();
        _drafting.Clear();
        OnStateChanged();
      }
    }

    public bool CanUndo => _session.CanUndo;

    public bool CanRedo => _session.CanRedo;

    public void Undo() {
      // A corner cut holds an edit session open, so it is cancelled before undo; otherwise undo
      // would act inside that session. Any drag solve still travelling must also land first, so
      // undo steps back from what is on screen.
      if (_corner != null) EndCorner(false);
      _dragSolves.Settle();
      _session.Undo();
    }

    public void Redo() {
      // A corner cut holds an edit session open, so it is cancelled before redo, and any drag
      // solve still travelling lands first.
      if (_corner != null) EndCorner(false);
      _dragSolves.Settle();
      _session.Redo();
    }

    private void Commit(Sketch next) => _session.Commit(next);

    /// <summary>
    /// Commits an edit that needs no solve, such as a change of codes or of construction,
    /// keeping it as it stands.
    /// </summary>
    private void CommitUnsolved(Sketch next) => _session.CommitUnsolved(next);

    private void Edited() {
      // Anything selected or tagged that the edit has removed no longer exists, so
      // leaving it selected would act on entities and constraints the sketch no
      // longer has.
      Sketch current = _session.Current;
      // Selected ids are checked against the sketch after the edit. Any id the sketch can no
      // longer find is dropped.
      _selection.RemoveAll(id => current.Find(id) == null);
      // Markers are keyed by constraint, so a marker goes when its constraint is gone, even if its
      // host entity remains.
      _selectedMarkers.RemoveWhere(key => current.FindConstraint(key.Constraint) == null);
      OnStateChanged();
      SketchChanged?.Invoke(this, EventArgs.Empty);
    }

    private bool Failed => _session.Failed;

    /// <summary>How many directions the sketch can still move in, once solved.</summary>
    public int Freedom => _session.Freedom;

    public Analysis CurrentAnalysis => _session.CurrentAnalysis;

    public SketchTool Tool {
      get => _drafting.Tool;
      set {
        // Output mode only ever selects, so any other tool asked for is turned into the select
        // tool.
        if (_outputMode) value = SketchTool.Select;
        // Switching tools cancels a corner cut, since the cut belongs to the tool that started it.
        if (_corner != null) EndCorner(false);
        _drafting.Tool = value;
        Cursor = value == SketchTool.Select ? Cursors.Default : Cursors.Crosshair;
        OnStateChanged();
      }
    }

    /// <summary>
    /// Where a click on the drawing would land: on an existing point so shapes join cleanly,
    /// otherwise on the pointer, snapped to the grid when grid snapping is on.
    /// </summary>
    private SketchSnap SnapAt(PointF control) {
      SketchHit? hit = HitTest(control);
      // An existing point takes precedence over the grid, and the snap carries that point itself,
      // so the new shape shares it rather than stacking a copy on top.
      if (hit is { Kind: SketchHitKind.Point } h) {
        var point = (Point)h.Entity;
        return new SketchSnap(_session.Current[point.X], _session.Current[point.Y], point);
      }

      (double x, double y) = Pull(control);

      // Grid snapping applies only to free positions, never to an existing point that was hit.
      if (GridSnap) (x, y) = SketchGrid.Snap((x, y), GridSpacing);

      return new SketchSnap(x, y, null);
    }

    /// <summary>
    /// Places the next point of the tool being drawn with, or, with shift held on a point,
    /// starts cutting that corner.
    /// </summary>
    private void Place(PointF control, bool shift) {
      // While a corner is being cut, the next click only keeps the cut. It never also places a
      // point.
      if (_corner != null) {
        EndCorner(true);
        return;
      }

      // A corner is cut only when no drawing is in progress, the tool has a cut, and the click
      // lands on an existing point. Otherwise shift is passed on to the drafting step.
      if (shift && !_drafting.HasPending
        && SketchDrafting.CutFor(Tool) is { } cut
        && SnapAt(control).Point is { } atPoint) {
        BeginCorner(atPoint, cut, control);
        return;
      }

      _message = null;
      // Drafting returns a sketch only once the shape is complete. Until then the click just adds
      // a pending point, and only a redraw is needed.
      if (_drafting.Add(_session.Current, SnapAt(control), shift) is { } next) {
        Commit(next);
      } else {
        Invalidate();
      }
    }

    // Cutting a corner is previewed as the pointer moves away from it, and kept with the
    // next click.
    private void BeginCorner(Point corner, CornerCut cut, PointF control) {
      _message = null;
      // This trial cut, at size 1, only asks whether the corner can be cut at all and collects the
      // reason if it can't. Its result is thrown away, and the real size follows the pointer in
      // PreviewCorner.
      if (SketchCorners.Cut(_session.Current, corner, cut, 1,
            out string error, out _) is null) {
        _message = error;
        Invalidate();
        return;
      }

      // The edit session opens before the corner is recorded, so every later preview is built from
      // the sketch as it stood at the press, and Escape or undo can drop it whole.
      BeginValueEdit();
      _corner = new CornerEdit(corner, cut);
      PreviewCorner(control);
    }

    private void PreviewCorner(PointF control) {
      // Cuts are always measured from the edit origin, not the current preview, so moving the
      // pointer back and forth never compounds earlier cuts.
      Sketch origin = _session.EditOrigin;
      (double x, double y) = Pull(control);
      // The cut is never smaller than what 8 pixels measure at the current zoom, so a pointer
      // resting on the corner still shows a visible cut. For example, at zoom 1 a unit is 50
      // pixels, so the smallest size is 8 / 50 = 0.16 units. Past that, the size is the straight
      // distance from the corner to the pointer in sketch units.
      double size = Math.Max(Math.Abs(Pull(new PointF(control.X + 8, control.Y)).X - x),
        Math.Sqrt(Math.Pow(x - origin[_corner!.Corner.X], 2) + Math.Pow(y - origin[_corner.Corner.Y], 2)));

      if (SketchCorners.Cut(origin, _corner.Corner, _corner.Cut, size,
            out _, out string[] remarks) is not { } cutting) {
        return;
      }

      _corner.Remarks = remarks;
      _session.PreviewSolved(cutting);
    }

    private void EndCorner(bool keep) {
      // The remarks are read before the corner is cleared, because clearing it discards them.
      string[] remarks = _corner?.Remarks ?? [];
      _corner = null;
      EndValueEdit(keep);

      // Remarks are shown only for a kept cut. A cancelled cut says nothing.
      if (keep && remarks.Length != 0) {
        _message = string.Join(" ", remarks);
      }

      Invalidate();
    }

    public void BeginValueEdit() {
      _dragSolves.Settle();
      _session.BeginEdit();
    }

    public IResult PreviewValue(ID id, string text) {
      Sketch origin = _session.EditOrigin;
      if (origin.FindConstraint(id) is not Dimension constraint) return Result<string>.Fail("The dimension is gone.", text);

      // Typing a value takes the place of any name or expression driving the dimension.
      Sketch named = SketchConventions.WithExpression(SketchConventions.WithName(origin, id, null), id, null);

      // A number sets the value as it stands, and an angle measure also takes a typed
      // angle, kept in degrees.
      Result<double> number = Interpret.Number(Fragments.Create(text));
      // A plain number is tried before an angle. For an angle measure a bare number is therefore
      // taken as it stands, which is in degrees.
      if (number.Success) {
        _session.PreviewSolved(named.Replace(constraint.WithValue(number.Value)));
        return number;
      }

      if (SketchConventions.IsAngle(constraint.Measure.Kind)) {
        Result<Grasshopper2.Types.Numeric.Angle> angle = Interpret.Angle(Fragments.Create(text));
        if (angle.Success) {
          _session.PreviewSolved(named.Replace(constraint.WithValue(angle.Value.Degrees)));
          return angle;
        }
      }

      // Letters name a component input, which drives the dimension instead, so the
      // sketch is previewed unsolved.
      string trimmed = text.Trim();
      // Text that can't start a name returns the failed number parse, so the error shown is the
      // one about the number. Empty text fails the same way.
      if (trimmed.Length == 0 || !char.IsLetter(trimmed[0]) && trimmed[0] != '_') return number;

      // A name is checked against the other names in the sketch before any preview, so a clash
      // never reaches the screen.
      if (SketchConventions.NameProblem(origin, id, trimmed) is { } problem) {
        return Result<string>.Fail(problem, text);
      }

      // A named dimension is driven from outside, so it is previewed without solving and keeps its
      // current geometry.
      _session.PreviewUnsolved(SketchConventions.WithName(named, id, trimmed));
      return Result<string>.Succeed(trimmed, text);
    }

    public IResult PreviewPoint(ID id, string text) {
      Sketch origin = _session.EditOrigin;
      if (origin.Find(id) is not Point point || !SketchConventions.IsInputPoint(origin, point)) {
        return Result<string>.Fail("The point is no longer fixed.", text);
      }

      // Points at one spot share a name, so every name at the picked spot is cleared first.
      (int, int) picked = SketchChains.Spot(origin, point);
      Sketch named = SketchConventions.WithExpression(origin, id, null);
      foreach (Point atSpot in origin.Entities.OfType<Point>()
                 .Where(other => SketchChains.Spot(origin, other) == picked)) {
        named = SketchConventions.WithName(named, atSpot.Id, null);
      }

      // Two numbers move the point.
      string[] parts = text.Split(',');
      // Exactly one comma means a position. The x part is checked first, so its error wins when
      // both parts are bad.
      if (parts.Length == 2) {
        Result<double> x = Interpret.Number(Fragments.Create(parts[0]));
        Result<double> y = Interpret.Number(Fragments.Create(parts[1]));
        if (!x.Success) return x;
        if (!y.Success) return y;
        _session.PreviewSolved(named.WithValue(point.X, x.Value).WithValue(point.Y, y.Value));
        return Result<string>.Succeed(text, text);
      }

      string trimmed = text.Trim();
      // Empty text clears the name. The point stays where it is, and the sketch is previewed
      // unsolved.
      if (trimmed.Length == 0) {
        _session.PreviewUnsolved(named);
        return Result<string>.Succeed(trimmed, text);
      }

      // Anything that is neither two numbers nor a name, such as a single number, is refused with
      // the expected form.
      if (!char.IsLetter(trimmed[0]) && trimmed[0] != '_') {
        return Result<string>.Fail("A fixed point takes two numbers, such as 3, 5, or a name.", text);
      }

      if (SketchConventions.NameProblem(origin, id, trimmed) is { } problem) {
        return Result<string>.Fail(problem, text);
      }

      _session.PreviewUnsolved(SketchConventions.WithName(named, id, trimmed));
      return Result<string>.Succeed(trimmed, text);
    }

    public IResult PreviewRelation(ID id, ID host, string text) {
      Sketch origin = _session.EditOrigin;
      Constraint? constraint = origin.FindConstraint(id);
      if (!SketchRelations.CanEdit(constraint, host))
        return Result<string>.Fail("The constraint is gone.", text);

      // A relation between angles takes its offsets as angles.
      bool angle = constraint is Relation relation && SketchConventions.IsAngle(relation.First.Kind);
      // The offsets are parsed before retargeting, so bad text never touches the sketch.
      Result<(double, double)> offsets = SketchRelations.Parse(text, angle);
      if (!offsets.Success) return offsets;

      if (SketchRelations.Retarget(origin, id, host, offsets.Value.Item1, offsets.Value.Item2)
        is not { } retargeted) {
        return Result<string>.Fail("This constraint can't be changed into a relation.", text);
      }

      _session.PreviewSolved(retargeted);
      return offsets;
    }

    public IResult PreviewIntercept(ID id, string text) {
      Sketch origin = _session.EditOrigin;
      if (origin.Find(id) is not Guide guide) return Result<string>.Fail("The guide is gone.", text);

      Result<double> value = Interpret.Number(Fragments.Create(text));
      if (!value.Success) return value;

      // An intercept held by a dimension is changed through that dimension, otherwise the
      // guide is moved directly.
      Dimension? driving = origin.Constraints.OfType<Dimension>()
        .FirstOrDefault(d => d.Measure.Kind == MeasureKind.Intercept
          && d.Measure.Entities[0].Id == id);

      // Changing a driven intercept directly would be undone by the solve, so the change goes
      // through the dimension instead.
      Sketch target = driving == null
        ? origin.WithValue(guide.Intercept, value.Value)
        : origin.Replace(driving.WithValue(value.Value));

      _session.PreviewSolved(target);
      return value;
    }

    /// <summary>Previews a value through whichever editor the constraint has.</summary>
    public IResult PreviewTarget(ID id, string text) {
      Sketch origin = _session.EditOrigin;

      if (origin.FindConstraint(id) is Dimension) return PreviewValue(id, text);

      // A fix is edited through its point, or through the named point at the same spot.
      if (origin.FindConstraint(id) is Fix fix) {
        // When a named point sits at the fix's spot, the edit goes to that point, because the name
        // lives there.
        ID at = (SketchConventions.NamedAt(origin, fix.Point) ?? fix.Point).Id;
        return PreviewPoint(at, text);
      }

      // Anything that is neither a dimension nor a fix is treated as a relation with no host.
      return PreviewRelation(id, Consol.ID.None, text);
    }

    public void EndValueEdit(bool keep) {
      // The status message is cleared only when ending the edit actually changed something.
      if (_session.EndEdit(keep)) _message = null;
    }

    private void ShowInlineEditor(RectangleF box, string initial, Func<string, IResult> preview) {
      BeginValueEdit();

      // The box is given in control coordinates and moved into content coordinates, so the editor
      // stays over its marker while the view pans.
      var editor = new InlineEditor(this, Map(box, CoordinateSystem.Control, CoordinateSystem.Content),
        initial, preview, () => EndValueEdit(false), false, true);
      editor.Closed += delegate {
        EndValueEdit(true);
      };
      editor.Show();
    }

    private void EditValue(SketchMarker marker) {
      Constraint constraint = marker.Constraint;
      RectangleF near = marker.Frame;
      // The editor is at least 70 pixels wide and 16 pixels wider than the marker, centred on it.
      RectangleF box = RectangleF.FromCenter(near.Center, new SizeF(Math.Max(near.Width + 16, 70), 22));

      if (constraint is Dimension dimension) {
        // A component's name replaces what the number would be, since that is what drives
        // the constraint, and what the marker already shows over its drawing.
        string text = SketchConventions.NameOf(_session.Current, dimension.Id)
          ?? dimension.Value.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);

        ShowInlineEditor(box, text, typed => PreviewValue(dimension.Id, typed));
        return;
      }

      // A fix is edited as the name or place of its point.
      if (constraint is Fix && _session.Current.Find(marker.Host) is Point atPoint) {
        ShowInlineEditor(box, SketchConventions.NameOf(_session.Current, atPoint.Id) ?? string.Empty,
          typed => PreviewPoint(atPoint.Id, typed));
        return;
      }

      if (SketchRelations.CanEdit(constraint, marker.Host)) {
        ShowInlineEditor(box, SketchRelations.Text(constraint), typed => PreviewRelation(constraint.Id, marker.Host, typed));
      }
    }

    // A point may go by a name, so that a component can drive it, and this is how the name
    // is given. Two numbers in the same editor place the point instead.
    private void EditName(Point point, PointF at) {
      Sketch sketch = _session.Current;
      // The edit goes to the named point at this spot where there is one, so an existing name is
      // renamed rather than duplicated.
      Point named = SketchConventions.NamedAt(sketch, point) ?? point;

      RectangleF box = RectangleF.FromCenter(at, new SizeF(70, 22));
      ShowInlineEditor(box, SketchConventions.NameOf(sketch, named.Id) ?? string.Empty,
        typed => PreviewPoint(named.Id, typed));
    }

    private void EditIntercept(Guide guide, PointF at) {
      RectangleF box = RectangleF.FromCenter(at, new SizeF(70, 22));
      string text = _session.Current[guide.Intercept].ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);

      ShowInlineEditor(box, text, typed => PreviewIntercept(guide.Id, typed));
    }

    private void KeyDownHandler(object? sender, KeyEventArgs e) {
      // A modifier changes what a click would do, so the drawing is updated to show it.
      if (_drafting.HasPending) Invalidate();

      HandleKey(e);
    }

    private void KeyUpHandler(object? sender, KeyEventArgs e) {
      if (_drafting.HasPending) Invalidate();
    }

    /// <summary>Handles the sketch surface's shortcuts.</summary>
    public void HandleKey(KeyEventArgs e) {
      // The command modifier is the Application key on macOS and Control elsewhere.
      Keys command = HostUtils.RunningOnOSX ? Keys.Application : Keys.Control;
      // The key counts as handled unless a branch below passes it on.
      e.Handled = true;

      // Redo is worth having under both conventions, since either habit is strong.
      if (e.Modifiers == command) switch (e.Key) {
        case Keys.Y:
          Redo();
          return;
        case Keys.A:
          SelectAll();
          return;
        case Keys.Z:
          Undo();
          return;
      }

      // Shift with the command key and Z is a second route to redo, alongside command Y.
      if (e.Modifiers == (command | Keys.Shift) && e.Key == Keys.Z) {
        Redo();
        return;
      }

      // Tab is checked before the custom shortcuts, so it always toggles the mode and can't be
      // taken by a shortcut.
      if (e.KeyData == Keys.Tab) {
        OutputMode = !OutputMode;
        return;
      }

      // Drawing and constraining shortcuts respond wherever the pointer is, so a sketch
      // can be built up without an ungainly reach for a toolbar.
      if (HandleShortcut(e.KeyData)) return;

      if (e.Modifiers == Keys.None) switch (e.Key) {
        case Keys.D0:
          ZoomToSketch();
          return;
        case Keys.Escape:
          // Escape backs out one step at a time: first the corner cut, then pending drafting
          // points, then the tool, and finally the selection.
          if (_corner != null) EndCorner(false);
          else if (_drafting.HasPending) {
            _drafting.Clear();
            Invalidate();
          } else if (Tool != SketchTool.Select) {
            Tool = SketchTool.Select;
          } else SelectNone();
          return;
        case Keys.Delete:
        case Keys.Backspace:
          DeleteSelection();
          return;
        default:
          e.Handled = false;
          return;
      }

      // Keys with modifiers that match nothing above are passed on to the host.
      e.Handled = false;
    }

    // The quick drawing and constraint keys, which are remembered and changed from a dialog
    // like any other shortcut.
    private bool HandleShortcut(Keys keys) {
      SketchShortcuts shortcuts = SketchShortcuts.Current;
      // In output mode only the output actions respond. Tool and constraint shortcuts are ignored
      // there, even if they share keys.
      if (_outputMode) {
        foreach (SketchOutputAction action in Enum.GetValues(typeof(SketchOutputAction))) {
          if (shortcuts.Get(SketchShortcuts.IdOf(action)) != keys) continue;
          Act(action);
          return true;
        }

        return false;
      }

      // The first tool whose shortcut matches wins, and tools come before constraints, so a key
      // bound to both picks the tool.
      foreach (SketchTool tool in Enum.GetValues(typeof(SketchTool))) {
        if (shortcuts.Get(SketchShortcuts.IdOf(tool)) != keys) continue;

        Tool = tool;
        return true;
      }

      foreach (ConstraintKind kind in Enum.GetValues(typeof(ConstraintKind))) {
        if (shortcuts.Get(SketchShortcuts.IdOf(kind)) != keys) continue;

        Constrain(kind);
        return true;
      }

      return false;
    }

    // Built once and kept, since every marker is measured with it.
    private global::Eto.Drawing.Font MarkerFont => _markerFont ??= EtoFonts.Label(9f / StandardFonts.PixelsPerPoint);

    private float MeasureText(string text) => MarkerFont.MeasureString(text).Width;

    private void DrawHandler(object? sender, ControlDrawEventArgs e) {
      // Nothing is drawn or laid out until the control has a size, so the marker and label arrays
      // keep their last layout.
      if (InnerBounds.IsEmpty) return;

      SketchView view = CreateView();
      // Markers and labels are laid out afresh on every draw, and every hit test afterwards uses
      // these arrays.
      SketchPainter.Draw(e.Graphics.ControlContext, view, out _markers, out _labels);
      if (_hoverMarker != null) {
        // The hovered marker is matched by key to its freshly laid-out copy, so its frame stays
        // current. It becomes null if the marker is gone.
        _hoverMarker = _markers.FirstOrDefault(marker => marker.Key == _hoverMarker.Key);
      }

      DrawGear(e.Graphics.ControlContext);
      DrawSnapTab(e.Graphics.ControlContext);
    }

    private SketchView CreateView() {
      var view = new SketchView(_session.Current, CurrentAnalysis, Mapping, MarkerFont,
        OsColours.WindowBackground, SystemColors.ControlText) {
        OutputMode = _outputMode,
        Conflicts = _session.Conflicts,
        ConflictRoots = _session.ConflictRoots,
        Selection = [.. _selection],
        SelectedMarkers = _selectedMarkers,
        Hover = _hover,
        HoverMarker = _hoverMarker?.Key,
        HoverCode = _hoverCode,
      };

      // While a guide is being placed, the preview is the guide through the pointer.
      if (_drafting.GuideAxis is { } guideAxis) {
        // A guide preview needs a pointer position, so none is shown while the pointer is outside.
        if (_mouseInside) {
          SketchSnap snap = SnapAt(_mouse);
          (double dx, double dy) = guideAxis == GuideAxis.Vertical ? (0, 1) : (1, 0);
          view.PreviewGuide = ((snap.X, snap.Y), (dx, dy));
        }
      } else if (_drafting.HasPending) {
        // Shift is read from the keyboard here rather than from an event, which is why key presses
        // trigger a redraw while drafting.
        view.PreviewShape = _drafting.Preview(SnapAt(_mouse), Keyboard.Modifiers.HasFlag(Keys.Shift))?.ToArray();

        // The points already placed are shown along with the shape they lead to.
        if (view.PreviewShape != null) {
          view.PreviewPoints = _drafting.Pending.Select(snap => (snap.X, snap.Y)).ToArray();
        }
      }

      var status = new List<string>();
      if (Failed) status.Add("the sketch could not be solved");
      if (_message != null) status.Add(_message);
      view.Status = status.ToArray();

      return view;
    }

    /// <summary>
    /// The mapping is rebuilt on every use from the current projection, so it is never stale after
    /// a pan or zoom.
    /// </summary>
    private SketchMapping Mapping => new(Projection.Origin, UnitSize * Projection.Zoom, InnerBounds);

    private PointF Push(double x, double y) => Mapping.Push(x, y);

    private PointF Push(Point point) => Mapping.Push(_session.Current, point);

    private (double X, double Y) Pull(PointF control) => Mapping.Pull(control);

    private PointF[] Outline(Entity entity) => Mapping.Outline(_session.Current, entity);

    private PointF Middle(Bend bend) => Mapping.Middle(_session.Current, bend);

    #region View handling

    private void SizeChangedHandler(object? sender, EventArgs e) {
      // The view is placed only once, on the first size change that gives the control a real area.
      if (_placed || InnerBounds.IsEmpty) return;

      _placed = true;

      // A sketch worth drawing is zoomed and panned to show it, so that reopening one is
      // the same picture as finishing it.
      if (_session.Current.Entities.Length > 1) ZoomToSketch();
      else Projection = Projection.SetOrigin(InnerBounds.Center);
    }

    /// <summary>
    /// Fits the sketch into view, clamped to the zoom the canvas allows.
    /// </summary>
    public void ZoomToSketch() {
      RectangleF area = InnerBounds;
      if (area.IsEmpty) return;

      (double left, double top, double right, double bottom) = SketchShapes.Bounds(_session.Current);
      // A floor of 0.001 keeps a single point, or a line along one axis, from dividing by zero.
      // Such a sketch is then held by the zoom clamp.
      double width = Math.Max(right - left, 0.001);
      double height = Math.Max(bottom - top, 0.001);

      // Empty space about the drawing, so its edges aren't point against point.
      const double margin = 0.8;
      // For example, a 400 × 300 area showing a 10 × 5 sketch gives min(40, 60) × 0.8 / 50 = 0.64.
      float zoom = (float)(margin * Math.Min(area.Width / width, area.Height / height) / UnitSize);
      // The zoom is clamped to between 0.01 and 100.
      zoom = Math.Max(0.01f, Math.Min(100f, zoom));

      // The middle of the sketch, whose y axis points up, goes to the middle of the view.
      var origin = new PointF(
        (float) (area.Center.X - zoom * UnitSize * (left + right) / 2),
        (float) (area.Center.Y + zoom * UnitSize * (top + bottom) / 2));

      Projection = Projection.SetZoom(zoom).SetOrigin(origin);
      Invalidate();
    }

    /// <summary>
    /// What lies under the pointer: a point first, then the grip in the middle of a bend,
    /// then the nearest curve.
    /// </summary>
    private SketchHit? HitTest(PointF control) {
      Sketch sketch = _session.Current;

      SketchHit? best = null;
      // Only points within PointPickRadius pixels can be hit.
      float bestDistance = PointPickRadius;

      // A point wins whenever one is within reach, since close to one is the ordinary case.
      foreach (Point point in sketch.Entities.OfType<Point>()) {
        PointF at = Push(point);
        float distance = at.Distance(control);
        // At an exact tie in distance a selected point wins, so stacked points favour the one
        // already picked.
        if (distance < bestDistance || (distance <= bestDistance && IsSelected(point))) {
          best = new SketchHit(SketchHitKind.Point, point);
          bestDistance = distance;
        }
      }

      if (best != null) return best;

      // A grip is small, so it wins only when the pointer is almost on it.
      foreach (Bend bend in sketch.Entities.OfType<Bend>()) {
        PointF at = Middle(bend);
        // The first bend whose grip is in reach wins, not the nearest.
        if (at.Distance(control) < MiddlePickRadius) return new SketchHit(SketchHitKind.Middle, bend);
      }

      // The nearest curve within CurvePickRadius pixels wins. This includes guides and anything
      // else with an outline.
      bestDistance = CurvePickRadius;

      foreach (Entity entity in sketch.Entities) {
        if (entity is Point) continue;

        foreach (LineF segment in Segments(Outline(entity))) {
          PointF nearest = segment.ClosestPoint(control, true);
          float distance = nearest.Distance(control);

          if (distance < bestDistance) {
            best = new SketchHit(SketchHitKind.Curve, entity);
            bestDistance = distance;
          }
        }
      }

      return best;
    }

    private SketchMarker? MarkerAt(PointF control) {
      // The search runs from the end, since later markers are drawn on top and should take the
      // click.
      for (int i = _markers.Length - 1; i >= 0; i--)
        if (_markers[i].Frame.Contains(control)) return _markers[i];

      return null;
    }

    private SketchCodeLabel? LabelAt(PointF control) {
      // The search runs from the end, since later labels are drawn on top.
      for (int i = _labels.Length - 1; i >= 0; i--)
        if (_labels[i].Frame.Contains(control)) return _labels[i];

      return null;
    }

    private SketchCodeLabel? LabelOf(Entity item) =>
      _labels.FirstOrDefault(label => label.Items.Any(own => own.Id == item.Id));

    /// <summary>Every point at the location, for picking between a stack of them.</summary>
    private Point[] StackAt(PointF location) => _session.Current.Entities.OfType<Point>()
      .Where(point => Push(point).Distance(location) <= 1).ToArray();

    private void DragSolved(SolveResult solve) => _session.Preview(solve);

    private void DragFailed(Exception exception) {
      // An InvalidOperationException carries a message meant for the status line. Any other
      // failure is logged, and the drag carries on.
      if (exception is InvalidOperationException) _message = exception.Message;
      else Logger.Add(Level.Error, $"A sketch drag failed: {exception}");
      Invalidate();
    }

    /// <summary>
    /// Which points a drag on this hit moves: the point itself, the endpoints of a line,
    /// or those of a bend pressed on its curve. Empty for anything else.
    /// </summary>
    private static Point[] DraggedPoints(SketchHit hit) {
      // The point hit is the one dragged.
      if (hit.Kind == SketchHitKind.Point) return [(Point)hit.Entity];
      if (hit.Entity is Line line) return [line.Start, line.End];
      // A bend pressed on its middle grip has its own drag, so only a press on its curve moves its
      // endpoints.
      if (hit.Entity is Bend curve && hit.Kind == SketchHitKind.Curve) return [curve.Start, curve.End];
      return [];
    }

    /// <summary>Replaces any pending solve with one for the current pointer location.</summary>
    private void RequestDragSolve(DragRecord drag, PointF location, bool shift) {
      (double x, double y) = Pull(location);
      bool? horizontal = null;
      if (shift) {
        (x, y) = SketchDrafting.LockToAxis(drag.StartSketch, (x, y), out bool locked);
        horizontal = locked;
      }

      (double dx, double dy) = (x - drag.StartSketch.X, y - drag.StartSketch.Y);

      // One dragged point, the pressed one where there is one, stands for the whole group:
      // every dragged point receives the same offset, so it is the one that should fall on
      // a grid line.
      int? lead = GridSnap ? SnapLead(drag) : null;
      double spacing = GridSpacing;
      // The shared offset is adjusted so the lead point lands on the grid, and the lock tells the
      // grid which axis may change.
      if (lead is not null) (dx, dy) = SketchGrid.Offset(drag.Origins[lead.Value], (dx, dy), spacing, horizontal);

      double[] targetsX = drag.Origins.Select(o => o.X + dx).ToArray();
      double[] targetsY = drag.Origins.Select(o => o.Y + dy).ToArray();
      if (lead is { }) {
        // Only the axis that is free to move is snapped. A horizontal lock keeps y fixed, so only
        // x is snapped; a vertical lock snaps only y.
        if (horizontal != false) targetsX[lead.Value] = SketchGrid.Snap(targetsX[lead.Value], spacing);
        if (horizontal != true) targetsY[lead.Value] = SketchGrid.Snap(targetsY[lead.Value], spacing);
      }
      // The sketch and options are captured now, since the solve runs later on another thread.
      Sketch from = _session.Current;
      SolveOptions options = Options;

      SketchHit hit = drag.Hit;

      // A group drags all its points to their targets, keeping the pressed point with the
      // pointer where the solve allows.
      if (drag.Group) {
        // Local copies are taken for the group lambda.
        double[] snapX = targetsX, snapY = targetsY;
        Point? held = (Point?)(hit.Kind == SketchHitKind.Point ? hit.Entity : null);
        _dragSolves.Request(token => GroupDrag(from, drag, snapX, snapY, held, options, token));
        return;
      }

      // A bend pressed on its middle grip, and a circle, an arc or a guide pressed on its
      // rim, each have a drag of their own. Anything else moves the dragged points.
      if (hit.Kind == SketchHitKind.Middle)
        _dragSolves.Request(token => Solver.DragMiddle(from, (Bend)hit.Entity, x, y, drag.Origin, options, token));
      else if (hit.Kind == SketchHitKind.Curve && (hit.Entity is Circle || hit.Entity is Arc || hit.Entity is Guide))
        _dragSolves.Request(token => Solver.DragRim(from, hit.Entity, x, y, drag.Origin, options, token));
      else if (drag.Points.Length > 0) {
        Point[] points = drag.Points;
        _dragSolves.Request(token => Solver.Drag(from, points, targetsX, targetsY, drag.Origin, options, token));
      }
    }

    /// <summary>
    /// The index of the dragged point that should land on the grid: the first point of what
    /// was pressed, or the first dragged point when that isn't among them.
    /// </summary>
    private static int? SnapLead(DragRecord drag) {
      // With nothing dragged there is nothing to snap.
      if (drag.Points.Length == 0) return null;

      Point? leader = DraggedPoints(drag.Hit).FirstOrDefault();
      int index = leader is null ? -1 : Array.FindIndex(drag.Points, point => point.Id == leader.Id);
      // When the pressed entity's first point isn't among the dragged points, the first dragged
      // point leads instead.
      return index < 0 ? 0 : index;
    }

    /// <summary>
    /// Solves a group drag, then puts the point held under the pointer at its target when
    /// the solve could still have it, so that the point in contact with the pointer keeps
    /// pace with it and grid snapping stays effective while grabbing part of the sketch.
    /// </summary>
    private static SolveResult GroupDrag(Sketch from, DragRecord drag, double[] targetsX, double[] targetsY,
      Point? held, SolveOptions options, CancellationToken token) {
      SolveResult moved = Solver.Drag(from, drag.Points, targetsX, targetsY, drag.Origin, options, token);
      // A failed solve and a drag with no held point are returned as they stand.
      if (held == null || !moved.Converged) return moved;

      int index = Array.IndexOf(drag.Points, held);
      if (index < 0) return moved;

      Sketch placed = moved.Sketch;
      // For example, a tolerance of 1e-6 on a sketch 100 units across allows the held point to
      // miss its target by 1e-4.
      double allowance = options.Tolerance * placed.CharacteristicLength;
      if (Math.Max(Math.Abs(placed[held.X] - targetsX[index]), Math.Abs(placed[held.Y] - targetsY[index])) <= allowance) {
        return moved;
      }

      // A second solve pulls the held point alone onto its target, starting from the first result.
      // If it fails, the first result stands.
      SolveResult keep = Solver.Drag(placed, [held], [targetsX[index]], [targetsY[index]], placed, options, token);
      return keep.Converged ? keep : moved;
    }

    #endregion

    #region Mouse and keys

    private void MouseDownHandler(object? sender, MouseEventArgs e) {
      // Only a plain primary press is handled. A primary press combined with another button does
      // nothing.
      if (e.Buttons != MouseButtons.Primary) return;

      // Focus is taken so the keyboard shortcuts reach the canvas after a click.
      Focus();
      e.Handled = true;
      _mouse = e.Location;
      // This flag is cleared here and set only when the press lands on empty space, so the
      // mouse-up knows whether to clear the selection.
      _pressedEmpty = false;

      // The symbols take the click first, since they belong to the space around the sketch.
      if (GearFrame.Contains(e.Location)) {
        Frame.Hide();
        ShowSettingsMenu();
        return;
      }

      if (SnapTabAt(e.Location)) {
        Frame.Hide();
        ToggleGridSnap();
        return;
      }

      // A solve still travelling between the canvas and the solver thread must land before
      // anything picks from or moves through the sketch that is being shown. Without this, a
      // click that follows a drag can find the drag's own residue rather than the sketch.
      _dragSolves.Settle();

      bool shift = e.Modifiers.HasFlag(Keys.Shift);

      // Drawing tools place points, so selecting and dragging happen only with the select tool.
      if (Tool != SketchTool.Select) {
        Place(e.Location, shift);
        return;
      }

      SketchMarker? marker = MarkerAt(e.Location);
      if (marker != null) {
        Select(marker, shift);
        return;
      }

      // A label reads as a single name, so it stands for all of the entities it names.
      SketchCodeLabel? label = LabelAt(e.Location);
      if (label != null) {
        Narrow(label.Items[0], shift);
        return;
      }

      SketchHit? hit = HitTest(e.Location);
      if (hit == null) {
        _pressedEmpty = true;
        BeginWindowSelect();
        return;
      }

      Sketch sketch = _session.Current;

      // Dragging a part of a selection carries the rest of it along, so they stay in
      // the relationships to each other that the sketch was formed with. Without the
      // selection the pressed entity is dragged by itself, which means anything drawn
      // on top of another shape can still be picked and moved away from it.
      Entity[] selection = Selection;
      // A group drag happens only when the pressed entity is one of two or more selected entities.
      bool group = selection.Length > 1 && IsSelected(hit.Value.Entity);

      Point[] points = group ? SketchSelections.DragPoints(sketch, selection) : DraggedPoints(hit.Value);
      // The start positions of all dragged points are taken now, so every later move offsets from
      // them.
      _drag = new DragRecord(hit.Value, e.Location, Pull(e.Location),
        points, points.Select(p => (sketch[p.X], sketch[p.Y])).ToArray(), sketch, shift, group);
    }

    private void MouseMoveHandler(object? sender, MouseEventArgs e) {
      _mouse = e.Location;
      _mouseInside = true;

      // A cut corner follows the pointer and needs no mouse button held, so a point can be
      // picked without the dragging rule deciding that the pointer is mid-gesture.
      if (_corner != null) {
        PreviewCorner(e.Location);
        return;
      }

      DragRecord? drag = _drag;

      // With no drag, or with the button released, the pointer only updates the hover state.
      if (drag == null || !e.Buttons.HasFlag(MouseButtons.Primary)) {
        bool select = Tool == SketchTool.Select;
        _hoverGear = GearFrame.Contains(e.Location);
        _hoverMarker = select ? MarkerAt(e.Location) : null;
        _hoverCode = select ? LabelAt(e.Location)?.CodeAt(e.Location) : null;

        // A measure and a code both answer for their own spot, so none of the entity
        // under them is offered too.
        _hover = select && (_hoverMarker != null || _hoverCode != null)
          ? null : HitTest(e.Location);
        Invalidate();
        return;
      }

      // A drag starts only after the pointer has moved more than 3 pixels, so a slightly shaky
      // click still counts as a click.
      if (!drag.Moved && drag.Start.Distance(e.Location) <= 3) {
        return;
      }

      drag.Moved = true;
      RequestDragSolve(drag, e.Location, e.Modifiers.HasFlag(Keys.Shift));
    }

    private void MouseUpHandler(object? sender, MouseEventArgs e) {
      DragRecord? drag = _drag;
      // The drag is cleared before anything else, so none of the paths below, or a later event,
      // can see it again.
      _drag = null;

      if (drag == null) {
        // A click on nothing empties the selection, unless shift was held, which
        // matches how the pointer click selects in the rest of the environment.
        if (_pressedEmpty && !e.Modifiers.HasFlag(Keys.Shift)) SelectNone();
        _pressedEmpty = false;
        return;
      }

      // A press that never moved is treated as a click and selects.
      if (!drag.Moved) {
        // Points stacked on one another can't be picked apart by clicking, so a click
        // reports them all and lets the pointer say which to take.
        if (drag.Hit.Kind == SketchHitKind.Point && !_outputMode) {
          Point[] stack = StackAt(Push((Point)drag.Hit.Entity));
          if (stack.Length > 1) {
            ShowStackMenu(stack, drag.Toggle, e.Location);
            return;
          }
        }

        Narrow(drag.Hit.Entity, drag.Toggle);
        return;
      }

      // The drag is recorded once its last solve has landed, so undo returns to where it began.
      _dragSolves.Finish(() => {
        if (_session.Record(drag.Origin)) _message = null;
      });
    }

    private void MouseLeaveHandler(object? sender, MouseEventArgs e) {
      _mouseInside = false;
      _hoverGear = false;
      _hover = null;
      _hoverMarker = null;
      _hoverCode = null;
      Invalidate();
    }

    private void MouseDoubleClickHandler(object? sender, MouseEventArgs e) {
      // Double clicks only act with the select tool.
      if (e.Buttons != MouseButtons.Primary || Tool != SketchTool.Select) return;

      // The gear and the snap tab take their own clicks.
      RectangleF gear = GearFrame;
      if (gear.Contains(e.Location) || SnapTabAt(e.Location)) return;

      if (_outputMode) {
        DoubleClickOutputs(e);
        return;
      }

      // The fix, distance and angle symbols open up directly, so changing a value is a
      // single double click on it.
      SketchMarker? value = MarkerAt(e.Location);
      if (value != null) {
        e.Handled = true;
        // Clearing the drag stops the mouse-up that follows this double click from being read as a
        // click or a drag.
        _drag = null;
        EditValue(value);
        return;
      }

      SketchHit? clicked = HitTest(e.Location);
      if (clicked is not { } hit) return;

      if (hit.Kind == SketchHitKind.Point) {
        // A point can be given a name only while it stands alone.
        if (hit.Entity is Point point && SketchConventions.IsInputPoint(_session.Current, point)
          && StackAt(Push(point)).Length == 1) {
          e.Handled = true;
          _drag = null;
          EditName(point, e.Location);
        }

        // A double click on a point that can't be named does nothing, and the event is left
        // unhandled.
        return;
      }

      e.Handled = true;
      _drag = null;

      // A guide's intercept is edited where it was double clicked.
      if (hit.Entity is Guide guide) {
        EditIntercept(guide, e.Location);
        return;
      }

      // Double clicking a curve flips it between construction and shape, and the rest of
      // the selection follows the curve that was clicked.
      Widen(hit.Entity);
      Sketch flagged = _session.Current;
      // The clicked curve decides the direction, so a mixed selection ends up all construction or
      // all shape.
      bool onTheShape = !SketchConventions.IsConstruction(flagged, hit.Entity);
      foreach (Entity target in Targets(hit.Entity).Where(target => target is not Point)) {
        flagged = SketchConventions.WithConstruction(flagged, target, onTheShape);
      }

      CommitUnsolved(flagged);
    }

    /// <summary>In output mode a double click edits the codes of a measure, a label or an item.</summary>
    private void DoubleClickOutputs(MouseEventArgs e) {
      SketchMarker? measure = MarkerAt(e.Location);
      if (measure != null) {
        e.Handled = true;
        _drag = null;
        // When the measure is part of a selection of measures, the codes are edited for all of
        // them together.
        ID[] ids = SelectedMeasures.Any(other => other.Id == measure.Constraint.Id)
          ? SelectedMeasures.Select(other => other.Id).ToArray()
          : [measure.Constraint.Id];
        ShowCodeEditor(measure.Frame, string.Join(", ", SketchConventions.OutputsOf(_session.Current, measure.Constraint.Id)),
          text => PreviewCodes(ids, text));
        return;
      }

      SketchCodeLabel? label = LabelAt(e.Location);
      // A label stands for its first item, as on a single click.
      Entity? item = label?.Items[0] ?? (HitTest(e.Location) is { } hit ? hit.Entity : null);
      if (item is null) return;
      e.Handled = true;
      _drag = null;
      Widen(item);

      // A double click on a single code in a label renames that code everywhere rather than
      // editing this item's codes.
      if (label?.CodeAt(e.Location) is { } code) {
        RenameCode(code, label.Frame);
        return;
      }

      EditCodes(item, LabelOf(item)?.Frame ?? RectangleF.FromCenter(e.Location, new SizeF(60, 11)));
    }

    private void MouseDwellHandler(object? sender, MouseDwellEventArgs e) {
      // No tooltips are shown while a drag is under way.
      if (_drag != null) return;

      if (GearFrame.Contains(e.ControlPoint)) {
        Frame.Show(GearIcon, "Settings", "Change the sketch settings.");
        return;
      }

      if (SnapTabAt(e.ControlPoint)) {
        Frame.Show(SnapIcon, "Snap To Grid", GridSnap
          ? "Click here to stop drawn and dragged points snapping to the grid."
          : "Click here to snap drawn and dragged points to the finest grid lines on screen.");
        return;
      }

      if (_outputMode) {
        ShowOutputModeTooltip(e.ControlPoint);
        return;
      }

      Sketch sketch = _session.Current;
      if (Tool == SketchTool.Select && MarkerAt(e.ControlPoint) is { } marker) {
        SketchTooltips.ForConstraint(sketch, marker).Show();
        return;
      }

      if (HitTest(e.ControlPoint) is not { } hit) return;

      switch (hit.Kind) {
        case SketchHitKind.Point:
          // A point in a stack may belong to any of the shapes that meet there, so
          // hovering one reports what to keep in mind while moving it without knowing
          // which point was meant.
          Point point = (Point)hit.Entity;
          Point[] stack = StackAt(Push(point));
          (stack.Length > 1 ? SketchTooltips.ForStack(sketch, stack) : SketchTooltips.ForPoint(sketch, point)).Show();
          break;
        case SketchHitKind.Middle:
          SketchTooltips.ForGrip(sketch, (Bend)hit.Entity).Show();
          break;
        default:
          SketchTooltips.ForEntity(sketch, hit.Entity).Show();
          break;
      }
    }

    /// <summary>Explains what the selection or hover would do, so nothing in output mode has to be tried to be learnt.</summary>
    private void ShowOutputModeTooltip(PointF control) {
      if (Tool == SketchTool.Select && MarkerAt(control) is { } marker) {
        string detail = marker.Constraint is Dimension ? "Double click to assign a new target value, or assign a name to drive this constraint from a component input."
          : marker.Constraint is Reference ? "Double-click to change the output code of this measure."
          : marker.Constraint is Fix ? "Double-click to rename this point, or clear the name so no component input drives it."
          : string.Empty;
        Frame.Show(SketchButtons.IconOf(marker.Constraint), SketchNames.Describe(marker.Constraint), detail);
        return;
      }

      if (Tool == SketchTool.Select && LabelAt(control) != null) {
        Frame.Show(SketchButtons.CodeIcon, "Output codes", "Double-click to assign a different output code.");
        return;
      }

      if (HitTest(control) is not { Kind: SketchHitKind.Point } hit) return;

      Point[] stack = StackAt(Push((Point)hit.Entity));
      if (stack.Length < 2) return;

      List<string> names = stack.Select(point => SketchNames.Describe(_session.Current, point)).ToList();
      names.Add(string.Empty);
      names.Add("Click to choose one of them.");
      Frame.Show(null, $"{stack.Length} points here", string.Join(Environment.NewLine, names));
    }

    /// <summary>Offers each of the points in a stack, since they all sit at the one place.</summary>
    private void ShowStackMenu(Point[] stack, bool toggle, PointF location) {
      Sketch sketch = _session.Current;
      var menu = new ContextMenu();
      menu.AddLabel($"{stack.Length} points here");
      foreach (Point point in stack) {
        Point chosen = point;
        // Each item captures its own copy of the loop variable for its command.
        ButtonMenuItem? item = menu.AddItem(SketchNames.Describe(sketch, point), null, new Command((_, _) => Select(chosen, toggle))) as ButtonMenuItem;
        // The icon marks the origin, a fixed point or a free point.
        if (item != null) item.Image = MenuImage(point.Id == sketch.Origin.Id ? SketchTooltips.OriginIcon : sketch.IsFixed(point.X) ? SketchTooltips.FixedPointIcon : SketchTooltips.FreePointIcon);
      }

      // A name only makes sense on a point the component is allowed to set, since a
      // constrained point would be forced back wherever the sketch puts it.
      Point? fixedPoint = stack.FirstOrDefault(point => SketchConventions.IsInputPoint(sketch, point));
      if (fixedPoint != null) {
        Point? named = SketchConventions.NamedAt(sketch, fixedPoint);
        string label = named == null ? "Name…" : $"Rename {SketchConventions.NameOf(sketch, named.Id)}…";
        menu.AddSeparator();
        menu.AddItem(label, null, new Command((_, _) => EditName(fixedPoint, Push(fixedPoint))));
      }

      menu.Show(this, location);
    }

    private static Image? MenuImage(IIcon? icon) {
      if (icon == null) return null;
      var background = OsColours.WindowBackground;

      // Both sizes are offered, so the menu's own scaling doesn't have to smooth a 24px
      // icon down and turn its antialiasing to a bitmap's worth of mud.
      return new global::Eto.Drawing.Icon(
        new IconFrame(1, icon.DrawToBitmap(new Size(16, 16), 0, background)),
        new IconFrame(2, icon.DrawToBitmap(new Size(32, 32), 0, background)));
    }

    /// <summary>Whether the sketch shows its outputs, for naming and measuring, rather than its geometry for drawing.</summary>
    public bool OutputMode {
      get => _outputMode;
      set {
        // Setting the same mode again does nothing, so no state change is raised.
        if (_outputMode == value) return;

        _outputMode = value;
        // Drawing tools place geometry, so output mode only ever selects.
        if (value) Tool = SketchTool.Select;

        _hoverCode = null;
        _hoverMarker = null;
        Invalidate();
        OnStateChanged();
      }
    }

    /// <summary>The code drawn highlighted, as if the pointer rested on it.</summary>
    public string? HighlightedCode {
      get => _hoverCode;
      set {
        // Codes compare case-sensitively here, so a change of case alone still redraws.
        if (string.Equals(_hoverCode, value, StringComparison.Ordinal)) return;

        _hoverCode = value;
        Invalidate();
      }
    }

    /// <summary>Every distinct name in use, how many places it labels, and for measurements, what kind. Nameless references are omitted.</summary>
    public (string Code, SketchOutputKind? Measure, int Count)[] OutputSummary() => SketchCodes.Summary(_session.Current);

    public void SelectCode(string code) {
      var sketch = _session.Current;
      SetSelection(sketch.Entities.Where(entity =>
        SketchConventions.OutputsOf(sketch, entity.Id).Any(own => string.Equals(own, code, StringComparison.OrdinalIgnoreCase))));
      // Markers from the last layout are matched too, so measures carrying the code are also
      // selected.
      foreach (SketchMarker marker in _markers.Where(marker =>
        SketchConventions.OutputsOf(sketch, marker.Constraint.Id).Any(own => string.Equals(own, code, StringComparison.OrdinalIgnoreCase)))) {
        _selectedMarkers.Add(marker.Key);
      }

      Invalidate();
    }

    /// <summary>What an action on the item reaches: the whole selection when the item is part of it, otherwise the item alone.</summary>
    private Entity[] Targets(Entity item) => IsSelected(item) ? Selection : [item];

    private Reference[] SelectedMeasures =>
      _markers.Where(marker => _selectedMarkers.Contains(marker.Key))
        .Select(marker => _session.Current.FindConstraint(marker.Constraint.Id))
        .OfType<Reference>()
        .Distinct()
        .ToArray();

    private ID[] CodeableSelection =>
      _selection.Concat(SelectedMeasures.Select(measure => measure.Id))
        .Where(id => SketchCodes.IsCodeable(_session.Current, id)).ToArray();

    private void EditCodes(Entity item, RectangleF near) {
      ID[] ids = Targets(item).Select(target => target.Id).ToArray();
      string text = string.Join(", ", SketchCodes.CodesAt(_session.Current, item));
      ShowCodeEditor(near, text, typed => PreviewCodes(ids, typed));
    }

    private void RenameCode(string code, RectangleF near) =>
      ShowCodeEditor(near, code, typed => PreviewRename(code, typed));

    private void ShowCodeEditor(RectangleF near, string initial, Func<string, IResult> preview) {
      var box = RectangleF.FromCenter(near.Center, new SizeF(Math.Max(near.Width + 16, 90), 22));
      ShowInlineEditor(box, initial, preview);
    }

    /// <summary>Previews giving any number of items the codes typed, separated by commas.</summary>
    public IResult PreviewCodes(ID[] ids, string text) {
      Sketch origin = _session.EditOrigin;
      // Ids that can no longer carry codes are skipped. The preview fails only when none are left.
      if (!ids.Any(id => SketchCodes.IsCodeable(origin, id)))
        return Result<string>.Fail("The curves, points and measures are gone.", text);

      return Preview(ids.Where(id => SketchCodes.IsCodeable(origin, id))
        .Aggregate(origin, (sketch, id) => SketchCodes.WithCodes(sketch, id, text)), text);
    }

    public IResult PreviewAddCodes(ID[] ids, string text) {
      Sketch origin = _session.EditOrigin;
      if (!ids.Any(id => SketchCodes.IsCodeable(origin, id)))
        return Result<string>.Fail("The curves, points and measures are gone.", text);

      return Preview(ids.Where(id => SketchCodes.IsCodeable(origin, id))
        .Aggregate(origin, (sketch, id) => SketchCodes.WithCodes(sketch, id, string.Join(",", SketchCodes.CodesAt(sketch, id)) + "," + text)), text);
    }

    public IResult PreviewRename(string code, string text) =>
      Preview(SketchConventions.RenameCode(_session.EditOrigin, code, text), text);

    private IResult Preview(Sketch edited, string text) {
      if (SketchConventions.CodesProblem(edited, text) is { } problem)
        return Result<string>.Fail(problem, text);

      _session.PreviewUnsolved(edited);
      return Result<string>.Succeed(text, text);
    }

    /// <summary>Where an editor for an item or a measure opens.</summary>
    private RectangleF NearOf(ID id) {
      Entity? item = _session.Current.Find(id);
      // Where the id is not an entity, its first marker is used. Failing both, the middle of the
      // view is used.
      return item != null ? NearOf(item) : _markers.FirstOrDefault(other => other.Constraint.Id == id)?.Frame
        ?? RectangleF.FromCenter(InnerBounds.Center, new SizeF(60, 11));
    }

    private RectangleF NearOf(Entity item) {
      SketchCodeLabel? label = LabelOf(item);
      if (label != null) return label.Frame;

      PointF[] shape = item is Point single ? [Push(single)] : Outline(item);
      // The middle point of the outline is used as the anchor. An empty outline falls back to the
      // centre of the view.
      PointF at = shape.Length == 0 ? InnerBounds.Center : shape[shape.Length / 2];

      // Held clear of the edges, so a label never lands where its own box is clipped.
      RectangleF clear = InnerBounds;
      clear.Inflate(-60, -20);
      // When the control is too small for the inset, the anchor is left unclamped.
      if (clear.Width > 0 && clear.Height > 0)
        at = new PointF(Math.Max(clear.Left, Math.Min(clear.Right, at.X)), Math.Max(clear.Top, Math.Min(clear.Bottom, at.Y)));

      return RectangleF.FromCenter(at, new SizeF(60, 11));
    }

    /// <summary>Whether the action would do anything now, for items, points and known codes.</summary>
    public bool CanAct(SketchOutputAction action) {
      Sketch sketch = _session.Current;
      Entity[] selection = Selection;
      // A measure action is possible whenever the selection can be measured that way.
      if (SketchOutputActions.MeasureOf(action) is { } kind)
        return SketchConventions.CanMeasure(sketch, kind, selection);

      return action switch {
        SketchOutputAction.Chain or SketchOutputAction.Construction =>
          selection.Any(item => item is not Point and not Guide),
        SketchOutputAction.SameCodes => selection.Any(item => SketchCodes.CodesAt(sketch, item).Length != 0),
        SketchOutputAction.ClearCodes => CodeableSelection.Any(id => SketchCodes.CodesAt(sketch, id).Length != 0),
        _ => CodeableSelection.Length != 0,
      };
    }

    /// <summary>Applies one menu action, which updates the output model rather than the sketch geometry.</summary>
    public void Act(SketchOutputAction action) {
      // An action that can't apply does nothing, so shortcuts can't act on a selection that
      // doesn't suit them.
      if (!CanAct(action)) return;
      // Any drag solve in flight lands before the sketch is read.
      _dragSolves.Settle();

      Sketch sketch = _session.Current;
      Entity[] selection = Selection;
      ID[] codeable = CodeableSelection;

      if (SketchOutputActions.MeasureOf(action) is { } kind) {
        Sketch measuring = SketchConventions.AddMeasure(sketch, kind, selection, out Reference measure);
        // The measure is committed before its marker is laid out, so the layout sees it.
        CommitUnsolved(measuring);
        // The layout is asked only for the new measure, to find where its editor should open.
        SketchMarker? marker = SketchMarkers.Layout(measuring, Push, MeasureText, out _,
            constraint => constraint.Id == measure.Id)
          .FirstOrDefault();

        // The new measure is named at once, since a value nobody can refer to is of little use.
        ShowCodeEditor(marker?.Frame ?? NearOf(selection[0]), string.Empty, typed => PreviewCodes([measure.Id], typed));
        return;
      }

      switch (action) {
        case SketchOutputAction.Chain:
          SetSelection(SketchSelections.Chained(sketch, selection));
          return;
        case SketchOutputAction.SameCodes:
          SetSelection(SketchSelections.SameCodes(sketch, selection));
          return;
        case SketchOutputAction.SetCodes:
          ShowCodeEditor(NearOf(codeable[0]), string.Join(", ", SketchCodes.CodesAt(sketch, codeable[0])), typed => PreviewCodes(codeable, typed));
          return;
        case SketchOutputAction.AddCode:
          ShowCodeEditor(NearOf(codeable[0]), string.Empty, typed => PreviewAddCodes(codeable, typed));
          return;
        case SketchOutputAction.ClearCodes:
          CommitUnsolved(codeable.Aggregate(sketch, (edited, id) => SketchCodes.WithCodes(edited, id, null)));
          return;
        case SketchOutputAction.Construction:
          Entity[] curves = selection.Where(item => item is not Point and not Guide).ToArray();
          // When every selected curve is already construction, they all become shape. Otherwise
          // they all become construction.
          bool construction = !curves.All(sketch.IsConstruction);
          CommitUnsolved(curves.Aggregate(sketch, (edited, curve) => SketchConventions.WithConstruction(edited, curve, construction)));
          return;
      }
    }

    /// <summary>The picked entities, in selection order.</summary>
    public Entity[] Selection => _selection.Select(_session.Current.Find).OfType<Entity>().ToArray();

    public bool IsSelected(Entity entity) => _selection.Contains(entity.Id);

    private void Select(Entity entity, bool toggle) {
      if (toggle) {
        // Toggling removes the id if present and adds it otherwise. Markers are left alone.
        if (!_selection.Remove(entity.Id)) _selection.Add(entity.Id);
      } else {
        _selection.Clear();
        _selectedMarkers.Clear();
        _selection.Add(entity.Id);
      }

      OnStateChanged();
    }

    /// <summary>
    /// Selects just the entity, remembering for a short while the selection it was narrowed
    /// from, so a double click that follows can widen back to it.
    /// </summary>
    private void Narrow(Entity entity, bool toggle) {
      // The earlier selection is remembered only for a plain click on a member of a selection of
      // two or more.
      _narrowed = toggle || !IsSelected(entity) || _selection.Count <= 1 ? null
        : (entity.Id, _selection.ToArray(), Environment.TickCount);

      Select(entity, toggle);
    }

    /// <summary>Restores the selection a click narrowed, when the same entity is double clicked soon after.</summary>
    private void Widen(Entity entity) {
      if (_narrowed is { } narrowed
        && narrowed.Entity == entity.Id && Environment.TickCount - narrowed.At < 1500) {
        _selection.Clear();
        _selection.AddRange(narrowed.Selection);
        OnStateChanged();
      }

      _narrowed = null;
    }

    private void Select(SketchMarker marker, bool toggle) {
      if (toggle) {
        // Toggling a marker leaves the entity selection alone.
        if (!_selectedMarkers.Remove(marker.Key)) _selectedMarkers.Add(marker.Key);
      } else {
        _selection.Clear();
        _selectedMarkers.Clear();
        _selectedMarkers.Add(marker.Key);
      }

      OnStateChanged();
    }

    private void SetSelection(IEnumerable<Entity> items) {
      _selection.Clear();
      _selectedMarkers.Clear();
      // Duplicate entities are dropped, so each id is selected once.
      _selection.AddRange(items.Select(item => item.Id).Distinct());
      OnStateChanged();
    }

    public ID[] SelectedConstraints {
      get {
        var tagged = new HashSet<ID>(_markers.Select(marker => marker.Constraint.Id));
        var ids = new HashSet<ID>(_selectedMarkers.Select(key => key.Constraint));

        return _session.Current.Constraints
          .Where(c => ids.Contains(c.Id) || !tagged.Contains(c.Id) && c.Entities.Length > 0
            && c.Entities.All(e => _selection.Contains(e.Id)))
          .Select(c => c.Id)
          .ToArray();
      }
    }

    /// <summary>Selects the marker of a given constraint, so following an error lands on what it names.</summary>
    public void SelectConstraint(ID id) {
      _selection.Clear();
      _selectedMarkers.Clear();

      foreach (SketchMarker marker in _markers.Where(marker => marker.Constraint.Id == id))
        _selectedMarkers.Add(marker.Key);

      // A constraint without a marker of its own falls back to what it affects.
      if (_selectedMarkers.Count == 0 && _session.Current.FindConstraint(id) is { } constraint)
        _selection.AddRange(constraint.Entities.Select(e => e.Id));

      OnStateChanged();
    }

    public void SelectAll() {
      Sketch sketch = _session.Current;
      _selection.Clear();
      // The origin is never part of select all, so deleting everything leaves it in place.
      _selection.AddRange(sketch.Entities.Where(e => e.Id != sketch.Origin.Id).Select(e => e.Id));
      OnStateChanged();
    }

    public void SelectNone() {
      // Selecting nothing when nothing is selected raises no state change.
      if (_selection.Count == 0 && _selectedMarkers.Count == 0) return;

      _selection.Clear();
      _selectedMarkers.Clear();
      OnStateChanged();
    }

    public void DeleteSelection() {
      // Any pending drag solve lands first, so the deletion applies to the sketch on screen.
      _dragSolves.Settle();

      // In outputs mode the sketch itself isn't changed, so deleting means forgetting the
      // codes or measurements rather than removing geometry.
      if (_outputMode) {
        Sketch cleared = Selection
          .Aggregate(_session.Current, (sketch, item) => SketchCodes.WithCodes(sketch, item, null));

        foreach (Reference measure in SelectedMeasures) cleared = cleared.Remove(measure);

        _selectedMarkers.Clear();

        // The unchanged instance means there was nothing to clear, so nothing is committed and
        // only the display is refreshed.
        if (!ReferenceEquals(cleared, _session.Current)) CommitUnsolved(cleared);
        else OnStateChanged();

        return;
      }

      Entity[] entities = Selection;
      SketchMarker[] markers = _markers.Where(marker => _selectedMarkers.Contains(marker.Key)).ToArray();
      // With nothing selected the sketch is not committed, so no empty undo step appears.
      if (entities.Length == 0 && markers.Length == 0) return;

      Sketch sketch = _session.Current;

      // The picked markers are removed first, then each entity that is still there.
      foreach (SketchMarker marker in markers) sketch = SketchMarkers.Remove(sketch, marker);

      foreach (Entity entity in entities)
        if (sketch.Find(entity.Id) is { } current) sketch = sketch.Remove(current);

      _selection.Clear();
      _selectedMarkers.Clear();
      Commit(sketch);
    }

    private void WindowSelectionHandler(object? sender, WindowSelectionEventArgs e) {
      _pressedEmpty = false;

      // Where the selection rectangle sits on screen, so that a point can be tested against
      // it on the right side of the zoom rather than against its sketch coordinates.
      RectangleF frame = Map(e.Window.Box, CoordinateSystem.Content, CoordinateSystem.Control);
      bool crossing = e.Window.IsCrossing;

      // Shift adds to the selection; without it the window replaces the selection.
      if (!Keyboard.Modifiers.HasFlag(Keys.Shift)) {
        _selection.Clear();
        _selectedMarkers.Clear();
      }

      foreach (Entity entity in _session.Current.Entities) {
        // Entities already selected are skipped, so shift never deselects.
        if (_selection.Contains(entity.Id)) continue;

        PointF[] outline = Outline(entity);
        bool inside;

        // A single outline point, as for a point entity, is tested on its own in both window
        // modes.
        if (outline.Length == 1) {
          inside = frame.Contains(outline[0]);
        } else if (crossing) {
          // Any part of the entity, rather than needing all of it, so a shape that is
          // bigger than the selection area can still be picked by drawing across it.
          inside = outline.Any(frame.Contains)
            || Segments(outline).Any(segment => e.Window.Selects(Map(segment), 0.5f));
        } else {
          // A plain window needs every outline point inside.
          inside = outline.All(frame.Contains);
        }

        if (inside) _selection.Add(entity.Id);
      }

      OnStateChanged();
    }

    private LineF Map(LineF segment) => new(
      Map(segment.Start, CoordinateSystem.Control, CoordinateSystem.Content),
      Map(segment.End, CoordinateSystem.Control, CoordinateSystem.Content));

    private static IEnumerable<LineF> Segments(PointF[] outline) {
      // Each consecutive pair of outline points makes one segment.
      for (int i = 1; i < outline.Length; i++) yield return new LineF(outline[i - 1], outline[i]);
    }

    public bool CanConstrain(ConstraintKind kind) {
      // The result is cached until the sketch or selection changes, since menus and buttons ask
      // for every kind.
      if (_available == null) {
        Sketch sketch = _session.Current;
        Entity[] selection = Selection;

        _available = new HashSet<ConstraintKind>(((ConstraintKind[]) Enum.GetValues(typeof(ConstraintKind))).Where(k => Consol.Constrain.CanApply(sketch, k, selection)));
        // Fix is offered whenever some selected point can still be fixed, whatever the general
        // rule says.
        if (SketchSelections.Unfixed(sketch, selection) is not null) _available.Add(ConstraintKind.Fix);
      }

      return _available.Contains(kind);
    }

    public void Constrain(ConstraintKind kind) {
      _dragSolves.Settle();

      // When the kind can't apply, the status line lists what selections it needs, and nothing is
      // committed.
      if (!CanConstrain(kind)) {
        _message = string.Join(" ", SketchButtons.SelectionsFor(kind));
        Invalidate();
        return;
      }

      Sketch sketch = _session.Current;
      // Fix takes the unfixed points of the selection. Every other kind, and a fix that finds
      // nothing to fix, goes through the general rule.
      Sketch? fixing = kind == ConstraintKind.Fix ? SketchSelections.Unfixed(sketch, Selection) : null;
      fixing ??= Consol.Constrain.Apply(sketch, kind, Selection);
      // The selection is cleared before committing, so pruning after the commit has nothing to do.
      _selection.Clear();
      _message = null;
      Commit(fixing);
    }

    /// <summary>The gear that opens the settings, tucked into the corner of the sketch.</summary>
    private RectangleF GearFrame => new(InnerBounds.Right - 22, InnerBounds.Top + 2, 20, 20);

    private void DrawGear(Context context) {
      PointF at = GearFrame.Center;
      var iconContext = new IconContext(context, new RectangleF(at.X - 8, at.Y - 8, 16, 16), context.BackColour);

      if (!_hoverGear) {
        Func<Color, Color>? filter = iconContext.Filter;
        Color background = iconContext.Background;
        iconContext = iconContext.WithFilter(c => {
          // The background colour is kept at full strength. Everything else drops to 45% opacity,
          // so an icon that isn't hovered looks dimmed without a grey box.
          bool isBackground = c == background;
          if (filter != null) c = filter(c);
          return isBackground ? c : c.WithA(c.A * 0.45f);
        });
      }

      GearIcon.Draw(iconContext);
    }

    /// <summary>The tab that turns grid snapping on and off, in the lower right corner.</summary>
    private RectangleF SnapFrame => new(InnerBounds.Right - SnapTabSize, InnerBounds.Bottom - SnapTabSize, SnapTabSize, SnapTabSize);

    /// <summary>
    /// The snap tab is hidden and inactive in output mode.
    /// </summary>
    private bool SnapTabAt(PointF control) => !_outputMode && SnapFrame.Contains(control);

    /// <summary>Kept outside the session, so turning it off for one sketch turns it off for the next.</summary>
    private static bool GridSnap => (bool)Settings.SketchGridSnap;

    /// <summary>The spacing of the finest grid lines on screen, in sketch units.</summary>
    private double GridSpacing => SketchGrid.Spacing(Mapping.Unit);

    private static Color SnapTabColour => SystemColors.ControlText.MoveTo(EtoColours.WindowBackground, 0.2f, true);

    private static IIcon? SnapIcon => GridSnap ? SnapOnIcon : SnapOffIcon;

    private void ToggleGridSnap() {
      // The setting is stored outside the session, so it carries over to other sketches.
      Settings.SketchGridSnap.Value = !GridSnap;
      Invalidate();
    }

    private void DrawSnapTab(Context context) {
      if (_outputMode) return;

      RectangleF frame = SnapFrame;

      // The toolbar button language: rounded only on the two outer corners, squared against
      // the corners that meet the border of the drawing.
      using (var corner = new GraphicsPath()) {
        corner.AddArcLowerRight(frame.Up(), 4, true);
        corner.AddArcUpperLeft(frame, 3, false);
        corner.AddArcLowerRight(RectangleExtensionMethods.Left(frame), 4, true);
        corner.AddLine(corner.CurrentPoint, frame.BottomRight);
        corner.CloseFigure();
        context.Graphics.FillPath(SnapTabColour, corner);
      }

      PointF at = frame.Center;
      var iconContext = new IconContext(context, new RectangleF(at.X - 7, at.Y - 7, SnapIconSize, SnapIconSize), SnapTabColour);
      SnapIcon?.Draw(iconContext);
    }

    public event EventHandler? FigureRequested;

    /// <summary>The editing settings, behind the gear.</summary>
    private void ShowSettingsMenu() {
      Sketch sketch = _session.Current;
      var menu = new ContextMenu();

      menu.AddItem(Cmd.CreateCheck("Drawing mode",
        "Enable 'Drawing Mode' which allows for making changes and additions to the sketch. Press Tab to switch between modes.",
        !_outputMode, (_, _) => OutputMode = false));
      menu.AddItem(Cmd.CreateCheck("Output mode",
        "Enable 'Output Mode' which allows for the naming and categorisation of sketch elements to be outputted. Press Tab to switch between modes.",
        _outputMode, (_, _) => OutputMode = true));

      menu.AddSeparator();

      // Whether fixed points may be dragged away and projected back onto their limits.
      menu.AddItem(Cmd.CreateCheck("Allow fix drift",
        "Allow fixed points to be dragged away from their constrained regions and project them back onto the valid limits.",
        sketch.AllowFixedDrift, (_, _) => Commit(_session.Current.WithAllowFixedDrift(!_session.Current.AllowFixedDrift))));

      menu.AddSeparator();
      AddAllowanceItems(menu, sketch);

      // Simplifying merges stacked points and compatible consecutive curves.
      menu.AddSeparator();

      // The simplification is worked out when the menu opens, and choosing it commits that result.
      Sketch result = SketchSimplify.Simplify(sketch, out Simplification changes);
      // A sketch that failed to solve can't be simplified, so the entry explains why and stays
      // disabled.
      string what = Failed ? "Simplification is only possible on a valid sketch." : changes.Describe();

      Command simplify = Cmd.Create("Simplify",
        "Reduce the complexity of the sketch without changing the outcome geometry. Stacked points will be merged, as will compatible consecutive curves. " + what,
        (_, _) => Commit(result));
      simplify.Enabled = !Failed && changes.Changed;

      menu.AddItem(simplify);

      // Documentation figures are only offered where documentation is being authored.
      if (!string.IsNullOrWhiteSpace(Folders.DocumentationAuthoringFolder)) {
        menu.AddSeparator();
        menu.AddItem(Cmd.Create("Documentation figure…", "Write and preview the script for a documentation figure of this sketch, still or animated. The script is saved with the component, and in sketch files as #figure lines.",
          (_, _) => FigureRequested?.Invoke(this, EventArgs.Empty)));
      }

      menu.Show(this, GearFrame.BottomLeft);
    }

    /// <summary>The named allowed errors offered in the settings menu.</summary>
    private static readonly (ErrorAllowance Allowance, string Name, string Why)[] Allowances = [
      (ErrorAllowance.None, "None", "Every constraint has to be met exactly."),
      (ErrorAllowance.Small, "Small", "Constraints may be off by a millionth of the sketch size, enough to forgive rounding in typed values."),
      (ErrorAllowance.Medium, "Medium", "Constraints may be off by a ten-thousandth of the sketch size, which only shows when zoomed in a long way."),
      (ErrorAllowance.Large, "Large", "Constraints may be off by a hundredth of the sketch size, which can be visible."),
    ];

    private void AddAllowanceItems(ContextMenu menu, Sketch sketch) {
      menu.AddLabel("Allowed error", "When the constraints can't all be met, the sketch settles on the nearest compromise. It counts as solved while that compromise is within the allowed error.");

      bool anyNamed = false;

      foreach ((ErrorAllowance allowance, string name, string why) in Allowances) {
        ErrorAllowance chosen = allowance;
        string description = allowance == ErrorAllowance.None ? why
          : why + " For this sketch that's " + SketchConventions.FormatUnits(allowance.InUnits(sketch.CharacteristicLength)) + ".";

        // When no named allowance matches, the custom entry is the checked one.
        anyNamed |= sketch.AllowErrors == chosen;
        menu.AddItem(Cmd.CreateCheck(name, description, sketch.AllowErrors == chosen, (_, _) => {
          // Choosing the allowance already set commits nothing, so no undo step is added.
          if (_session.Current.AllowErrors != chosen) Commit(_session.Current.WithAllowErrors(chosen));
        }));
      }

      string customDescription = anyNamed
        ? "Type an allowed error of your own, in units such as \"5 microunits\" or as a fraction of the sketch size such as \"0.5 %\"."
        : "The allowed error is " + SketchConventions.FormatAllowance(sketch.AllowErrors) + ". Click to type another, in units such as \"5 microunits\" or as a fraction of the sketch size such as \"0.5 %\".";

      menu.AddItem(Cmd.CreateCheck("Custom", customDescription, !anyNamed, (_, _) => EditAllowance()));
    }

    private void EditAllowance() {
      RectangleF gear = GearFrame;
      var box = new RectangleF(gear.Right - 140, gear.Bottom + 2, 140, 22);
      ShowInlineEditor(box, SketchConventions.FormatAllowance(_session.Current.AllowErrors), PreviewAllowance);
    }

    private IResult PreviewAllowance(string text) {
      Result<ErrorAllowance> typed = SketchConventions.ParseAllowance(text);
      if (!typed.Success) return typed;

      // Grounded in the sketch as it was when the edit began, so typing a percentage says as much as it meant.
      _session.PreviewSolved(_session.EditOrigin.WithAllowErrors(typed.Value));
      return typed;
    }

    #endregion

    /// <summary>How stale a drag solve may get before the pointer has to wait for one.</summary>
    private static readonly TimeSpan MaximumDragSolveAge = TimeSpan.FromMilliseconds(150);
    private readonly SketchSession _session;
    private readonly List<ID> _selection = [];

    /// <summary>Constraint markers picked out directly, which may carry no entities of their own.</summary>
    private readonly HashSet<(ID Constraint, ID Host)> _selectedMarkers = [];
    private string? _message;
    private readonly SketchDrafting _drafting;
    private CornerEdit? _corner;
    /// <summary>
    /// The state of an open corner cut, which exists only between the shift-click that starts it
    /// and the click or cancel that ends it.
    /// </summary>
    private sealed class CornerEdit(Point corner, CornerCut cut) {
      /// <summary>What cutting the corner reported, so the edit can say so once kept.</summary>
      public string[] Remarks { get; set; } = [];

      public Point Corner { get; } = corner;
      public CornerCut Cut { get; } = cut;
    }

    private SketchMarker? _hoverMarker;
    private string? _hoverCode;
    private SketchMarker[] _markers = [];
    private SketchCodeLabel[] _labels = [];
    private global::Eto.Drawing.Font? _markerFont;

    internal const float PointPickRadius = 7;
    private const float MiddlePickRadius = 8;
    private const float CurvePickRadius = 6;
    private bool _placed;

    private const float UnitSize = 50;

    private SketchHit? _hover;
    private PointF _mouse;
    private bool _mouseInside;
    private DragRecord? _drag;
    private bool _pressedEmpty;
    private readonly DragSolveQueue<SolveResult> _dragSolves;

    /// <summary>A pressed point or line, held until the pointer says whether it was a click or a drag.</summary>
    private sealed class DragRecord(SketchHit hit, PointF start, (double X, double Y) startSketch, Point[] points, (double X, double Y)[] origins, Sketch origin, bool toggle, bool group) {
      /// <summary>What was under the pointer when the press happened.</summary>
      public SketchHit Hit { get; } = hit;
      public PointF Start { get; } = start;

      /// <summary>Where the pointer was when the press happened, in sketch units.</summary>
      public (double X, double Y) StartSketch { get; } = startSketch;

      /// <summary>The points this gesture moves.</summary>
      public Point[] Points { get; } = points;

      /// <summary>Where each of the points began, in sketch coordinates.</summary>
      public (double X, double Y)[] Origins { get; } = origins;

      /// <summary>The sketch the drag began from, so each move solves afresh from that start rather than compounding its own guesses.</summary>
      public Sketch Origin { get; } = origin;

      public bool Toggle { get; } = toggle;

      /// <summary>Whether the pressed entity was part of a larger selection, which drags along with it.</summary>
      public bool Group { get; } = group;
      /// <summary>
      /// Set once the pointer has moved past the threshold, and never cleared.
      /// </summary>
      public bool Moved { get; set; }
    }

    private bool _hoverGear;
    private const float SnapTabSize = 18;
    private const float SnapIconSize = 14;
    private static readonly IIcon GearIcon = AbstractIcon.FromName("Gear_16x16");
    private static readonly IIcon SnapOnIcon = AbstractIcon.FromName("GridSnap_14");
    private static readonly IIcon SnapOffIcon = AbstractIcon.FromName("GridNoSnap_14");

    private bool _outputMode;
    /// <summary>
    /// The entity clicked, the selection it was narrowed from, and the tick count at the click.
    /// </summary>
    private (ID Entity, ID[] Selection, int At)? _narrowed;
    private HashSet<ConstraintKind>? _available;
  }
}
