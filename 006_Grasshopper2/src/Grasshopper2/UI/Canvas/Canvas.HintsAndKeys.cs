/*
 * Part of the canvas control that paints overlays (debug text, frame statistics, the only-selected
 * tag, the window-selection filter label, message icons and hints) and routes keyboard, text,
 * gesture and mouse-dwell input. Painting and input share state: message icons are rebuilt into
 * _messageSymbols on each paint, and dwell tooltips hit-test that list. Ctrl-modified pinch and
 * scroll gestures share one cached relay in _nestedGesture, which forwards zoom and pan to an
 * object under the cursor. Keys and text go first to ActiveResponsive when a gesture is active.
 * ShowHint sets the visible hint and its target, DrawHint paints them, and HideHints clears them
 * and moves the hint to the dismissed list.
 */
using Grasshopper2.UI.Flex;
using Grasshopper2.Doc;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Framework;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Text;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Parameters;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parsing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Command = Rhino.Commands.Command;
using Keyboard = Eto.Forms.Keyboard;
using Keys = Eto.Forms.Keys;
using Mouse = Eto.Forms.Mouse;
using KeyEventArgs = Eto.Forms.KeyEventArgs;
using TextInputEventArgs = Eto.Forms.TextInputEventArgs;
using Eto.Drawing;
using Color = Eto.Drawing.Color;

namespace Grasshopper2.UI.Canvas
{
  sealed public partial class Canvas : FlexControl
  {
    #region rendering methods (painting)

    /// <summary>
    /// Paints a developer overlay. Document and solution state go at the lower right, display rule
    /// names at the lower left with the current one marked, and the current rule set at the upper
    /// left. Each visible active object gets its phase above it and its current id below it.
    /// </summary>
    private void DrawDebug(ControlGraphics graphics)
    {
      var f = StandardFonts.Mono(FontSize.Normal, FontStyle.Italic);
      var d = Document;
      var r = graphics.AssociatedControl.InnerBounds;
      // Adjusts the control's inner bounds by 5 pixels per side, so the anchored text keeps a
      // margin from the edges.
      r = r.AdjustSides(-5);
      var t0 = $"State: {d.State}";
      var t1 = "Owner: " + ParentWindow.Owner?.Title;
      var t2 = $"Objects: {d.Objects.Count}";
      var t3 = $"Finished: {d.Solution.State}[{d.Solution.State.MostRecentlyCompleted?.Id}]";
      var t4 = $"Running: {d.Solution.State}[{d.Solution.State.CurrentlyRunning?.Id}]";
      var text = String.Join(Environment.NewLine, t0, t1, t2, t3, t4);
      graphics.Control.DrawAnchoredText(f, Colors.Black, text, TextAnchor.LowerRight, r.BottomRight);

      var sb = new StringBuilder();
      foreach (var ruleName in Document.Display.DocumentRuleNames)
      {
        // The comparison is culture-invariant and case-sensitive, so only an exact name match gets
        // the filled marker.
        if (string.Equals(ruleName, Document.Display.CurrentRuleSetName, StringComparison.InvariantCulture))
        {
          sb.AppendLine("🔴 " + ruleName);
          continue;
        }
        sb.AppendLine("⭕\uFE0F " + ruleName);
      }
      graphics.Control.DrawAnchoredText(f, Colors.Black, sb.ToString(), TextAnchor.LowerLeft, r.BottomLeft);


      var rs = Document.Display.CurrentRuleSet;
      if (rs != null)
      {
        graphics.Control.DrawAnchoredText(f, Colors.Black, rs.ToString(), TextAnchor.UpperLeft, r.TopLeft);
      }

      var c = new Color(0f, 0f, 0f, 0.3f);
      // Only active objects are labelled, and objects outside the visible frame are skipped so
      // their text is never drawn.
      foreach (var obj in d.Objects.Forwards)
      {
        if (obj is not ActiveObject ao) continue;
        var objBounds = obj.Attributes.Bounds;
        if (!graphics.AssociatedControl.VisibleFrame.Intersects(objBounds)) continue;
        var state = ao.State;
        graphics.Content.DrawCenteredText(
          objBounds.MiddleTop.Move(0, -8),
          StandardFonts.Sans(FontSize.Normal, FontStyle.Bold),
          c,
          state.Phase.ToString());
        graphics.Content.DrawCenteredText(
          objBounds.MiddleBottom.Move(0, 8),
          StandardFonts.Sans(FontSize.Normal, FontStyle.Bold),
          c,
          state.CurrentId.ToString());
      }
    }

    /// <summary>
    /// Counts frames in total and within the current rate window. The rate is recomputed once at
    /// least a second has passed since the window anchor: for example, 75 frames over 1.25 s gives
    /// 60.0 fps. The counter and anchor are then reset.
    /// </summary>
    private void DrawFrameDiagnostics(ControlGraphics graphics)
    {
      _diagnosticFrames++;
      _diagnosticFpsFrames++;

      var now = DateTime.UtcNow;
      // The anchor starts at its default value, so the first call starts the first window here
      // instead of measuring from the start of the epoch.
      if (_diagnosticFpsAnchor == default) _diagnosticFpsAnchor = now;
      var elapsed = (now - _diagnosticFpsAnchor).TotalSeconds;
      if (elapsed >= 1.0)
      {
        _diagnosticFps = _diagnosticFpsFrames / elapsed;
        _diagnosticFpsFrames = 0;
        _diagnosticFpsAnchor = now;
      }

      // A document with a parent is the nested document opened when editing a cluster.
      var scope = Document.Parent is null ? "normal" : "nested (cluster edit)";
      var lines = string.Join(Environment.NewLine,
        $"frames: {_diagnosticFrames}",
        $"rate:   {_diagnosticFps:0.0} fps",
        $"frame:  {FullFrameDuration.TotalMilliseconds:0.0} ms",
        $"canvas: {scope}");

      var font = StandardFonts.Mono(FontSize.Small);
      var size = graphics.Control.MeasureString(font, lines);
      // The box sits 8 px from the top-left corner, padded 6 px left of the text and 5 px above
      // it, plus the remaining width and height padding.
      var box = new RectangleF(8, 8, size.Width + 12, size.Height + 10);
      graphics.Control.FillRectangle(new Color(1, 1, 1, 0.8f), box);
      graphics.Control.DrawRectangle(new Color(0, 0, 0, 0.5f), box);
      graphics.Control.DrawText(font, Colors.Black, box.Left + 6, box.Top + 5, lines);
    }

    /// <summary>
    /// Draws a centred tag near the top of the control while the display is limited to selected
    /// objects, and draws nothing otherwise.
    /// </summary>
    private void DrawOnlySelectedTag(Skin skin, ControlGraphics graphics)
    {
      if (!Document.Display.OnlySelected) return;

      var font = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);
      var size = graphics.Control.MeasureString(font, "Showing Only Selected");
      var frame = new RectangleF(0, 3, size.Width + 12, size.Height + 6);
      // Centres the tag horizontally and rounds to whole pixels. Its 3 px top offset was set
      // above.
      frame.X = (float)Math.Round(0.5f * (Width - frame.Width));
      graphics.Control.DrawOutsideShadow(frame.AdjustSides(-4), ShadowSize.Medium);
      using (var path = frame.ToRoundedRectangle(4))
      {
        graphics.Control.FillPath(skin.Canvas.Edge, path);
      }
      graphics.Control.DrawText(font, skin.Canvas.Foreground, frame.X + 6, frame.Y + 3, "Showing Only Selected");
    }

    /// <summary>
    /// Shows which kinds of item a window selection will skip, but only while at least one filter
    /// is off and a non-empty selection box exists.
    /// </summary>
    private void DrawWindowSelectionLabel(ControlGraphics graphics)
    {
      if (WindowSelectObjects && WindowSelectWires && WindowSelectGroups)
        return;
      var ws = CurrentWindowSelection;
      if (ws is null)
        return;
      if (ws.Box.IsEmpty)
        return;

      var s = new Sentence();
      if (!WindowSelectObjects) s.Clause("no objects");
      if (!WindowSelectWires) s.Clause("no wires");
      if (!WindowSelectGroups) s.Clause("no groups");

      // The box is in content coordinates but the label is drawn in control space, so its
      // top-middle point is mapped and lifted 2 px to sit just above the box.
      var p = Map(ws.Box.MiddleTop, CoordinateSystem.Content, CoordinateSystem.Control);
      p = p.Move(0, -2);

      graphics.Control.DrawAnchoredText(StandardFonts.Sans(), OpenColor.Blue7, s.ToString(), TextAnchor.LowerMiddle, p);
    }

    private void CanvasMessagesChangedHandler(object sender, EventArgs e)
    {
      CanvasMessagesChangedHandler(Settings.CanvasMessages);
    }

    private void CanvasMessagesChangedHandler(bool setting)
    {
      // Enabling adds 1.0 to the animated icon value and disabling leaves it unchanged. The
      // repaint lets DrawMessageIcons pick up the new value through Animate.
      _zuiMessageIcons += setting ? 1.0f : 0;
      Invalidate();
    }

    #endregion

    /// <summary>
    /// Draws error, warning and remark icons for each visible object and records each drawn icon in
    /// _messageSymbols. MessageSymbolAt hit-tests that list, so tooltips always match the last
    /// painted frame.
    /// </summary>
    private void DrawMessageIcons(Skin skin, ControlGraphics graphics)
    {
      // Cleared before the fade check, so when icons are faded out no stale symbols remain for
      // hit-testing.
      _messageSymbols.Clear();
      var alpha = Animate(_zuiMessageIcons);
      alpha *= skin.Fades.Form;
      // With the animated value scaled by the form fade, icons below 5% opacity are not drawn at
      // all.
      if (alpha <= 0.05f) return;

      foreach (var att in _visibleAttributes)
      {
        int eCount = 0;
        int wCount = 0;
        int rCount = 0;
        bool eActions = false;
        bool rActions = false;
        bool wActions = false;

        // Counts are summed over the whole family of the owning object. A fault exception counts
        // as one extra error, on top of any error messages.
        foreach (var obj in att.Owner.EntireFamily)
        {
          if (obj.State?.FaultException is not null)
          {
            eCount++;
          }

          var extra = obj.State?.Data?.Messages;

          if (extra is not null)
          {
            rCount += extra.RemarkCount;
            wCount += extra.WarningCount;
            eCount += extra.ErrorCount;

            eActions |= extra.HasErrorActions;
            rActions |= extra.HasRemarkActions;
            wActions |= extra.HasWarningActions;
          }
        }

        // Objects with no messages of any level get no icons and no symbols.
        if (eCount + wCount + rCount == 0) continue;

        var x = att.Bounds.Right - 12;
        var y = att.Bounds.Top;

        // While zoomed out, with the name-plate in the top-right corner,
        // the marks slide from the right edge towards the horizontal middle.
        if (skin.Fades.Zuis > 0
          && att is ComponentAttributes componentAttributes
          && componentAttributes._zuiInTopRight)
        {
          // Linear blend between the right-edge position and the horizontal middle. For example,
          // with Zuis 0.5, x 188 and MiddleX 100, x becomes 144.
          x = (1 - skin.Fades.Zuis) * x + skin.Fades.Zuis * att.Bounds.MiddleX;
        }

        // Icons are laid out right to left, each 14 px apart, in the order error, warning, remark.
        // A missing level leaves no gap.
        if (eCount > 0)
        {
          var s = new MessageSymbol(att.Owner, MessageLevel.Error, eActions, new PointF(x, y), alpha);
          s.Draw(graphics.Content, skin);
          _messageSymbols.Add(s);
          x -= 14;
        }

        if (wCount > 0)
        {
          var s = new MessageSymbol(att.Owner, MessageLevel.Warning, wActions, new PointF(x, y), alpha);
          s.Draw(graphics.Content, skin);
          _messageSymbols.Add(s);
          x -= 14;
        }

        if (rCount > 0)
        {
          var s = new MessageSymbol(att.Owner, MessageLevel.Remark, rActions, new PointF(x, y), alpha);
          s.Draw(graphics.Content, skin);
          _messageSymbols.Add(s);
        }
      }
    }

    /// <summary>
    /// Returns the first recorded symbol containing the point, in draw order, or null. Where
    /// symbols overlap, the one drawn earliest wins.
    /// </summary>
    private MessageSymbol MessageSymbolAt(PointF point)
    {
      foreach (var s in _messageSymbols)
      {
        if (s.Contains(point)) return s;
      }

      return null;
    }

    #region user input

    protected override Response DispatchRotation(ResponseRotationArgs e)
    {
      // The target is resolved once, on the first event of a gesture, and the
      // whole gesture is routed to it even if the cursor drifts off.
      if (e.IsNewGesture)
      {
        _rotationTarget = null;
        var doc = Document;
        if (doc is not null)
        {
          var pick = doc.Objects.ResolvePick(e.ContentLocation, false, true, false, false);
          if (pick.Kind == Pick.ForegroundObject)
          {
            _rotationTarget = doc.Objects.Find(pick.ObjectUnderPick)?.Attributes as IResponsive;
          }
        }
      }

      // The base control gets the event first, and the resolved object only receives rotations the
      // base ignored.
      var handledDefault = base.DispatchRotation(e);
      if (handledDefault != Response.Ignored) return handledDefault;

      if (_rotationTarget is null) return Response.Ignored;

      var result = _rotationTarget.Responder.Rotation(e);
      // A repaint is requested only when the target actually responded.
      if (result != Response.Ignored) Invalidate();
      return result;
    }

    /// <summary>
    /// With exactly Ctrl held (no other modifiers), a pinch zooms inside the nested object under
    /// the cursor. Otherwise any relay is dropped and the canvas zooms normally.
    /// </summary>
    protected override void OnPinchGesture(PointF cursor, float magnification)
    {
      if (Keyboard.Modifiers == Keys.Control && TryAcquireRelay(cursor, NestedGestureMotion.Zoom, out var relay))
      {
        // Magnification is relative, so 1 + magnification is the scale step. A non-positive factor
        // has no logarithm and the event is swallowed without zooming.
        var factor = 1 + magnification;
        if (factor <= 0) return;
        // The step is converted to log2 units divided by 0.025 and accumulated in Dy: a factor of
        // 2 subtracts 40. ContinueZoom always receives the total since the anchor, not the
        // increment.
        relay.Dy -= (float)(Math.Log(factor, 2) / 0.025);
        relay.LastTick = DateTime.UtcNow;
        relay.Target.ContinueZoom(relay.Anchor, relay.Dy, relay.State);
        Invalidate();
        return;
      }

      EndNestedGesture();
      base.OnPinchGesture(cursor, magnification);
    }

    /// <summary>
    /// With exactly Ctrl held, scrolling pans inside the nested object under the mouse. Otherwise
    /// the relay is dropped and the canvas scrolls itself.
    /// </summary>
    protected override void OnScrollGesture(SizeF motion)
    {
      if (Keyboard.Modifiers == Keys.Control)
      {
        // The scroll event carries no cursor position, so the current mouse position is mapped
        // from screen to control coordinates.
        var cursorControl2 = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Control);

        if (TryAcquireRelay(cursorControl2, NestedGestureMotion.Pan, out var relay))
        {
          // Control-pixel motion is scaled into content units. For example, at zoom 2 the inverse
          // is 0.5, so 10 px of scroll moves the target 5 units. Each axis accumulates only if the
          // target supports panning along it.
          var scale = Projection.ZoomInverse;
          if (relay.Target.MotionTypes.HasFlag(MotionType.PanHorizontal))
            relay.Dx += motion.Width * scale;
          if (relay.Target.MotionTypes.HasFlag(MotionType.PanVertical))
            relay.Dy += motion.Height * scale;
          relay.LastTick = DateTime.UtcNow;
          relay.Target.ContinuePan(relay.Anchor, relay.Dx, relay.Dy, relay.State);
          Invalidate();
          return;
        }
      }

      EndNestedGesture();
      base.OnScrollGesture(motion);
    }

    /// <summary>
    /// Acquires (or continues) the nested relay for a gesture of `wanted`'s
    /// kind under the cursor. A cached relay is reused while gestures keep
    /// coming within the idle window; otherwise the object under the cursor
    /// is hit-tested again. Returns false (and ends any active relay) if
    /// under the cursor there is no nested object, the cursor is outside
    /// its boundary, or it doesn't support this gesture's motion.
    /// </summary>
    private bool TryAcquireRelay(PointF cursorControl, NestedGestureMotion wanted, out NestedGestureRelay relay)
    {
      var cached = _nestedGesture;
      // The cached relay skips hit-testing entirely, so a gesture stays with its target even after
      // the cursor leaves it. A different motion kind, or a pause of at least NestedGestureIdle,
      // forces a fresh pick.
      if (cached is not null
        && cached.Motion == wanted
        && DateTime.UtcNow - cached.LastTick < NestedGestureIdle)
      {
        relay = cached;
        return true;
      }

      EndNestedGesture();

      var d = Document;
      if (d is null)
      {
        relay = null;
        return false;
      }

      var cursor = Map(cursorControl, CoordinateSystem.Control, CoordinateSystem.Content);
      var pick = d.Objects.ResolvePick(cursor, includeGrips: false, includeForeground: true, includeBackground: false, recursive: false);
      if (pick.Kind != Pick.ForegroundObject)
      {
        relay = null;
        return false;
      }
      var target = d.Objects.Find(pick.ObjectUnderPick)?.Attributes as INestedNavigation;
      if (target is null)
      {
        relay = null;
        return false;
      }

      if (!target.MotionBoundary.Contains(cursor))
      {
        relay = null;
        return false;
      }

      // For panning, either axis is enough, because the mask test passes when any required bit is
      // set.
      var required = wanted == NestedGestureMotion.Pan ? MotionType.PanHorizontal | MotionType.PanVertical : MotionType.Zoom;
      if ((target.MotionTypes & required) == 0)
      {
        relay = null;
        return false;
      }

      // The target can still refuse to begin. Its returned state is kept in the relay and handed
      // back on every continue call.
      var ok = wanted == NestedGestureMotion.Pan
        ? target.BeginPan(cursor, out var state)
        : target.BeginZoom(cursor, out state);
      if (!ok)
      {
        relay = null;
        return false;
      }

      _nestedGesture = new NestedGestureRelay
      {
        Target = target,
        State = state,
        Anchor = cursor,
        Motion = wanted,
        LastTick = DateTime.UtcNow,
      };
      relay = _nestedGesture;
      return true;
    }

    /// <summary>
    /// Only drops the cached relay, so the next gesture hit-tests again. The target receives no end
    /// notification here.
    /// </summary>
    private void EndNestedGesture()
    {
      _nestedGesture = null;
    }

    #endregion

    #region hints

    /// <summary>
    /// The set of hints, lazily created on first access. The second list
    /// tracks the hints that should be considered dismissed.
    /// </summary>
    private IEnumerable<IHint> Hints
    {
      // As an iterator, this body runs only when enumeration starts. Active hints come first, then
      // dismissed ones, so ShowHint prefers hints that have not yet been dismissed.
      get
      {
        if (_hints0 is null)
        {
          _hints0 = new List<IHint>(CreateHints());
          _hints1 = new List<IHint>(_hints0.Count);
        }

        for (int i = 0; i < _hints0.Count; i++)
        {
          yield return _hints0[i];
        }

        for (int i = 0; i < _hints1.Count; i++)
        {
          yield return _hints1[i];
        }
      }
    }

    /// <summary>
    /// Instantiates every accessible IHint implementation in the loaded assemblies. Types whose
    /// instance is not an IHint are dropped.
    /// </summary>
    private static IHint[] CreateHints()
    {
      var list = new List<IHint>();
      foreach (var pair in PluginServer.State.LoadedAssemblies)
      {
        var assembly = pair;
        foreach (var type in assembly.AllAccessibleClassImplementations(typeof(IHint), true))
        {
          if (Activator.CreateInstance(type) is IHint hint)
          {
            list.Add(hint);
          }
        }
      }

      var hints = list.ToArray();
      // Shuffles the hints by sorting them against an array of random keys, so hint priority
      // differs per canvas.
      Array.Sort(new Random().CreateDoubleArray(hints.Length), hints);
      return hints;
    }

    private void CanvasHintsChangedHandler(object sender, EventArgs e)
    {
      CanvasHintsChangedHandler(Settings.CanvasHints);
    }

    /// <summary>
    /// Only disabling has an effect: the current hint is hidden at once. Enabling waits for the
    /// next ShowHint call.
    /// </summary>
    private void CanvasHintsChangedHandler(bool setting)
    {
      if (!setting)
      {
        HideHints();
        Invalidate();
      }
    }

    /// <summary>
    /// Clears the visible hint and its target. A hint that was active moves to the dismissed list.
    /// A hint hidden again while already dismissed is removed, so it is never offered again.
    /// </summary>
    private void HideHints()
    {
      var previous = _visibleHint;
      _visibleHint = null;
      _hintTarget = null;

      if (previous is null) return;

      if (_hints0.Contains(previous))
      {
        _hints0.Remove(previous);
        _hints1.Add(previous);
        return;
      }

      if (_hints1.Contains(previous))
      {
        _hints1.Remove(previous);
      }
    }

    /// <summary>
    /// Tries the family members in ascending InstanceId order, and for each one the hints in
    /// preference order. The first hint that applies is shown, and if none applies nothing is
    /// shown.
    /// </summary>
    private void ShowHint(IDocumentObject target)
    {
      // Hiding first means the previously visible hint is dismissed even when no new hint is
      // found.
      HideHints();

      if (!Settings.CanvasHints) return;

      var hints = Hints;
      var family = target.EntireFamily.ToArrayUnsafe();
      Array.Sort(ArrayEx.Convert(family, p => p.InstanceId), family);
      foreach (var obj in family)
      {
        foreach (var hint in hints)
        {
          if (hint.Applies(obj))
          {
            ShowHint(hint, obj);
            return;
          }
        }
      }
    }

    private void ShowHint(IHint hint, IDocumentObject target)
    {
      HideHints();

      if (!Settings.CanvasHints) return;

      _visibleHint = hint;
      _hintTarget = target;
      if (hint is not null)
      {
        hint.Canvas = this;
      }
    }

    /// <summary>
    /// Paints the visible hint next to its target. The hint is dropped when the target is null or
    /// belongs to a document other than the one now on the canvas.
    /// </summary>
    private void DrawHint(ControlGraphics graphics)
    {
      var hint = _visibleHint;
      if (hint is null) return;

      var obj = _hintTarget;
      if (Document != obj?.Document)
      {
        HideHints();
        return;
      }

      var kind = Kind.Floating;
      if (obj is IParameter parameter)
      {
        kind = parameter.Kind;
      }

      var location = obj.Attributes.Bounds.MiddleBottom;
      // Input parameters anchor at their bottom-left corner, outputs at their bottom-right, and
      // everything else at the bottom middle.
      switch (kind)
      {
        case Kind.Input: location = obj.Attributes.Bounds.BottomLeft; break;
        case Kind.Output: location = obj.Attributes.Bounds.BottomRight; break;
      }

      hint.Draw(graphics.ControlContext, StandardFonts.Script(), OpenColor.Cyan8, location, obj);
    }
    #endregion

    /// <summary>
    /// Shows an inline editor over the canvas, positioned at `frame`
    /// (canvas content coordinates). `apply` receives the entered text,
    /// `cancel` runs when editing is cancelled.
    /// </summary>
    public void ShowInlineEditor(RectangleF frame, string initial, Func<string, IResult> apply, Action? cancel = null)
    {
      if (apply is null) throw new ArgumentNullException(nameof(apply));

      // Only one inline editor exists at a time, so any open editor is closed before the new one
      // is created.
      _inlineEditor?.Close();
      _inlineEditor = null;
      var editor = new InlineEditor(this, frame, initial, apply, cancel, scaleWithZoom: true, card: false);
      _inlineEditor = editor;
      editor.Closed += (_, _) =>
      {
        // The identity check keeps a close event from an earlier editor from clearing the
        // reference to a newer one.
        if (ReferenceEquals(_inlineEditor, editor)) _inlineEditor = null;
      };
      editor.Show();
    }

    #region KeyDown handling

    /// <summary>
    /// The cursor mode follows the modifier keys only when no gesture is active, and an active
    /// gesture gets the key first. H then clears pending drop data, or else stops a running
    /// solution, or else hides scratch-object control points.
    /// </summary>
    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      if (ActiveResponsive is null)
      {
        var cursorContent = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
        UpdateCursorModeFromModifiers(e.Modifiers, cursorContent);
      }

      KeyDownActiveHandler(e);
      if (e.Handled) return;
      if (e.Key == Keys.H)
      {
        e.Handled = true;
        if (_dropData is not null)
        {
          _dropData = null;
          Invalidate();
        }
        else
        {
          var ss = Document?.Solution;
          if (ss is not null && ss.State.Phase == SolutionPhase.Running)
          {
            ss.Stop();
          }
          else
          {
            foreach (var obj in Document.Objects.Forwards)
            {
              if (obj is ScratchObject so && so.Attributes is ScratchAttributes sa)
              {
                sa.HideControlPoints();
              }
            }
          }
        }
        return;
      }

      // Character keys get their own handling; in this branch Delete and Backspace go through
      // DeleteSelection.
      if (e.IsChar)
      {
        // B opens the instantiation popup unless a gesture is active. Other character keys are
        // ignored and do not reevaluate nested navigation.
        switch (e.Key)
        {
          case Keys.B:
            if (ActiveResponsive is not null) return;
            e.Handled = true;
            ShowInstantiationPopup(false, null);
            return;
          case Keys.Delete:
          case Keys.Backspace:
            e.Handled = true;
            DeleteSelection();
            return;
        }
        return;
      }

      switch (e.Key)
      {
        case Keys.Delete:
        case Keys.Backspace:
          e.Handled = true;
          DeleteSelection();
          return;
        // Any other non-character key may change the modifiers that enable nested navigation.
        default:
          ReevaluateNestedNavigationMode();
          return;
      }
    }

    /// <summary>
    /// Handled and Capture consume the key. Release also ends the active gesture. Ignored leaves
    /// the event for KeyDownHandler, and any other response throws.
    /// </summary>
    private void KeyDownActiveHandler(KeyEventArgs e)
    {
      var ar = ActiveResponsive;
      if (ar is null) return;
      var r = ar.KeyDown(e);
      switch (r)
      {
        case Response.Handled:
        case Response.Capture:
          e.Handled = true;
          return;
        case Response.Release:
          ActiveResponsive = null;
          e.Handled = true;
          return;
        case Response.Ignored:
          return;
        default:
          throw new ArgumentOutOfRangeException($"Response unknown: {r}");
      }
    }

    #endregion

    /// <summary>
    /// Forwards a menu key to a gesture in progress, when there is one.
    /// Reports whether the gesture took it.
    /// </summary>
    internal bool ForwardMenuShortcut(Keys keyData)
    {
      var ar = ActiveResponsive;
      if (ar is null) return false;

      // The event is built with the key-up type and passed to KeyDown. A Release response ends the
      // gesture but counts as taken only if the responder set Handled.
      var e = new KeyEventArgs(keyData, KeyEventType.KeyUp);
      var response = ar.KeyDown(e);
      if (response == Response.Release) ActiveResponsive = null;
      return e.Handled || response == Response.Handled || response == Response.Capture;
    }

    #region KeyUp handling

    /// <summary>
    /// Releasing a modifier can change the cursor mode and nested navigation, so both are
    /// refreshed. The mode refresh happens only when no gesture is active.
    /// </summary>
    private void KeyUpHandler(object sender, KeyEventArgs e)
    {
      if (ActiveResponsive is null)
      {
        var cursorContent = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
        UpdateCursorModeFromModifiers(e.Modifiers, cursorContent);
      }

      ReevaluateNestedNavigationMode();
    }

    #endregion

    public void DeleteSelection()
    {
      var doc = Document;
      // When wire deletion is disallowed, every wire is deselected. Otherwise the optional filter
      // is applied to each wire's source and target parameters, and wires it matches are
      // deselected and spared.
      if (!AllowedActions.AllowDeleteWire)
      {
        doc.Objects.DeselectAllWires();
      }
      else
      {
        if (AllowedActions.DeleteWireFilter is { } f)
        {
          foreach (var w in doc.Objects.AllWires)
          {
            var from = doc.Objects.FindParameter(w.Source);
            var to = doc.Objects.FindParameter(w.Target);
            // Wires whose endpoints cannot both be resolved are left selected and skip the filter.
            if (from is not null && to is not null)
            {
              if (f((from, to)))
              {
                doc.Objects.DeselectWire(w);
              }
            }
          }
        }
      }

      if (!AllowedActions.AllowDeleteObject) doc.Methods.DeselectAll();

      // After deletion, a regular solution is started so downstream results reflect the removed
      // objects, and the display is refreshed.
      doc.Methods.DeleteSelection();
      doc.Solution.Start(SolutionMode.Regular);
      doc.Display.UpdateDisplay();
    }

    private void TextInputHandler(object sender, TextInputEventArgs e)
    {
      HandleTextInput(e);
    }

    /// <summary>
    /// Routes printable text into a gesture in progress first; otherwise to
    /// the search popup, or to the host application when auto-search is off.
    /// </summary>
    internal void HandleTextInput(TextInputEventArgs e)
    {
      var ar = ActiveResponsive;
      if (ar is not null)
      {
        var r = ar.TextInput(e);
        switch (r)
        {
          case Response.Ignored:
            break;
          case Response.Handled:
          case Response.Capture:
            e.Cancel = true;
            return;
          case Response.Release:
            ActiveResponsive = null;
            e.Cancel = true;
            return;
        }
      }

      // Past this point the text is always consumed by the canvas, whether it opens a search or is
      // forwarded.
      e.Cancel = true;
      if (Settings.CanvasAutoSearch)
      {
        ShowInstantiationPopup(false, e.Text);
        return;
      }

      // Focus moves to the host's main window and pending events are processed. The text is sent
      // as keystrokes only when no command or interactive get is running, and is otherwise
      // discarded.
      var active = RhinoDoc.ActiveDoc;
      RhinoApp.SetFocusToMainWindow(active);
      RhinoApp.Wait();

      if (Command.InCommand()) return;
      if (RhinoGet.InGet(active)) return;
      RhinoApp.SendKeystrokes(e.Text, false);
    }

    /// <summary>
    /// The tooltip sources are tried in fixed priority: tabs, tiles, message symbols, objects,
    /// validation discs. The first one that shows a tooltip stops the chain.
    /// </summary>
    private void MouseDwellHandler(object sender, MouseDwellEventArgs e)
    {
      if (MouseDwellTabs(e)) return;
      if (MouseDwellHandlerTiles(e)) return;
      if (MouseDwellHandlerSymbols(e)) return;
      if (MouseDwellHandlerObjects(e)) return;
      MouseDwellValidationDiscs(e);
    }

    private bool MouseDwellTabs(MouseDwellEventArgs e)
    {
      var s = Tabs?.TabAt(e.ControlPoint);
      if (s is null) return false;

      var icon = AbstractIcon.FromName("Grasshopper2File");
      // The tab for the file already on this canvas only gets a note, because clicking it would
      // not swap anything.
      if (ReferenceEquals(s.Head, Document))
      {
        Frame.Show(icon, s.Head.File.DisplayText, "This file is already loaded.");
        return true;
      }

      var image = s.Head.File.Thumbnail;
      if (image is null)
      {
        Frame.Show(icon, s.Head.File.DisplayText, "Click here to swap to this file.");
        return true;
      }

      Frame.Show(
        icon,
        s.Head.File.DisplayText,
        "Click here to swap to this file.",
        (context, frame) =>
        {
          context.Graphics.SetClip(frame);
          // The thumbnail rectangle is fitted to the image's size by ToOuterRectangle. The clip
          // set above keeps drawing inside the tooltip frame.
          frame = frame.ToOuterRectangle(new Size(image.Width, image.Height));
          context.Graphics.DrawImage(image, frame);
          context.Graphics.ResetClip();
        },
        new Size(ThumbnailHeight, 200));
      return true;
    }

    private bool MouseDwellHandlerTiles(MouseDwellEventArgs e)
    {
      var ts = Tiles;
      if (ts is null) return false;
      return ts.ShowTooltip(e.ControlPoint);
    }

    private bool MouseDwellHandlerSymbols(MouseDwellEventArgs e)
    {
      // Symbols are drawn in content graphics, so the hit test uses the content-space point.
      var s = MessageSymbolAt(e.ContentPoint);
      if (s is null) return false;

      s.ShowTooltip();
      return true;
    }
  }
}
