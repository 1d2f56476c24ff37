/*
 * Draws and drives the canvas widget of a timer object: a three-cell strip with a label holding
 * the name and delay text, a run button, and a link tab showing how many causal targets it has.
 * Layout measures the text only when marked dirty and builds the cell stack. Drawing, tooltips and
 * the nested responder all address that stack through the IxLabel, IxRun and IxLink constants.
 * DrawCausalWires recounts the targets while drawing their wires, and the link tab shows that
 * count. Right-clicking the link tab opens a menu of remove and add entries, and ids in the marked
 * set are drawn with an error-colored pen until the menu closes.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Attributes for the timer object.
  /// Displays a name label, play/pause button and causal link button.
  /// </summary>
  public sealed class TimerAttributes : Attributes<TimerObject>, IResponsive
  {
    /// <summary>
    /// Cell indices into Stack, in the same order as the three widths Layout passes to
    /// StackF.CreateFromTopLeft; hover and press use -1 for "no cell".
    /// </summary>
    private const int IxLabel = 0;
    private const int IxRun = 1;
    private const int IxLink = 2;

    private float _nameTextWidth;
    private float _delayTextWidth;
    /// <summary>
    /// Upper bound on the "Add Targets" menu entries; the nearest candidates are kept.
    /// </summary>
    private const int MaxAddCandidates = 8;
    /// <summary>
    /// Rewritten by every DrawCausalWires pass and only read by DrawLink, so the tab shows 0 until
    /// wires have been drawn at least once.
    /// </summary>
    private int _causalCount;

    /// <summary>
    /// Eases between 0 while paused and 1 while running; DrawCausalWires turns its progress into
    /// the wire dash pattern.
    /// </summary>
    private Animated<float> _uxWire = Animators.Finished(0f, Duration.Normal, Motion.EaseInOut);

    private readonly IIcon _iconPlay;
    private readonly IIcon _iconPause;
    private readonly IIcon _iconManual;

    /// <summary>
    /// Starts true so the first Layout call measures; InvalidateLayout sets it again when name or
    /// delay text changes.
    /// </summary>
    private bool _layoutDirty = true;
    private int _hoverIndex = -1;
    private int _pressIndex = -1;
    /// <summary>
    /// Marked ids switch their wire to the error pen; every change notifies the owner so the canvas
    /// repaints.
    /// </summary>
    private readonly HashSet<Guid> _markedTargets = new HashSet<Guid>();

    public TimerAttributes(TimerObject owner) : base(owner)
    {
      Responder = new TimerResponder(this);
      _iconPlay = AbstractIcon.FromName("Play");
      _iconPause = AbstractIcon.FromName("Pause");
      _iconManual = AbstractIcon.FromName("Manual");
    }

    public override void InvalidateLayout()
    {
      _layoutDirty = true;
    }

    /// <summary>
    /// Returns early unless dirty, so text widths stay cached between calls. Example: a name 40
    /// wide and a delay 30 wide give a label of 40 + 30 + 4 + 8 = 82, unless the left grip is
    /// wider.
    /// </summary>
    public override void Layout(Shape shape)
    {
      if (!_layoutDirty)
        return;
      _layoutDirty = false;

      _nameTextWidth = (float)Math.Ceiling(shape.FontWord.MeasureString(Owner.DisplayName ?? string.Empty).Width);
      // Falls back to measuring "????" when DelayDisplayText is null, so the label still reserves
      // room even though DrawLabel then draws no delay text.
      _delayTextWidth = (float)Math.Ceiling(shape.FontCode.MeasureString(Owner.DelayDisplayText ?? "????").Width);

      // Label contains name and delay time with small padding.
      int padding = _nameTextWidth > 0 ? 4 : 0;
      float labelWidth = _nameTextWidth + _delayTextWidth + padding + 8f;
      labelWidth = Math.Max(labelWidth, shape.Corners.LeftGripWidth);
      int runWidth = 20;
      // The link tab is at least as wide as the run button, and widened to fit the right grip.
      float linkWidth = Math.Max(runWidth, shape.Corners.RightGripWidth);
      Stack = StackF.CreateFromTopLeft(Pivot, runWidth + shape.Thickness, labelWidth, runWidth, linkWidth);
      Bounds = Stack.Bounds;
    }

    public Responses Responder
    {
      get;
    }

    #region Hover + Press

    /// <summary>
    /// Repaints only when the cell actually changes, so repeated MouseOver events over the same
    /// cell cause no redraw.
    /// </summary>
    private int HoverIndex
    {
      get => _hoverIndex;
      set
      {
        if (value != _hoverIndex)
        {
          _hoverIndex = value;
          InvalidateDisplay();
        }
      }
    }

    private int PressIndex
    {
      get => _pressIndex;
      set
      {
        if (value != _pressIndex)
        {
          _pressIndex = value;
          InvalidateDisplay();
        }
      }
    }

    #endregion

    /// <summary>
    /// Manual mode takes priority over the running state when choosing the run tooltip. Returning
    /// true claims the point; any other point falls through to the base tooltip.
    /// </summary>
    public override bool ShowTooltipAt(PointF point)
    {
      if (Stack[IxRun].Contains(point))
      {
        if (Owner.Manual)
          Frame.Show(_iconPlay, "Manual", "Click here to manually recompute all targets.", false);
        else if (!Owner.Running)
          Frame.Show(_iconPlay, "Paused", "Click here to start the update schedule.", false);
        else
          Frame.Show(_iconPause, "Running", "Click here to pause the update schedule.", false);
        return true;
      }
      if (Stack[IxLink].Contains(point))
      {
        Frame.Show(Owner.Icon, "Causality", "Left+Click and drag from here to causally link objects to this timer, Right+Click to show the target menu.", false);
        return true;
      }

      return base.ShowTooltipAt(point);
    }

    public override void Draw(Context context, Skin skin)
    {
      // Draw calls Layout itself so a Stack exists before any cell is drawn; this is cheap when
      // nothing is dirty.
      Layout(skin.Shape);

      var shade = skin.Shades[Owner];

      // Label: name + delay time
      DrawLabel(context, skin, shade);

      // Run button (play/pause icon)
      DrawRunButton(context, skin, shade);

      // Link button (count of causal targets)
      DrawLink(context, skin, shade);
    }

    private void DrawLabel(Context context, Skin skin, Shade shade)
    {
      var rectangle = Stack[IxLabel];
      var corners = skin.Shape.Corners;
      // Keeps only the left corner radii because the label is the leftmost cell and its right edge
      // meets the run button.
      corners = new CornerRadii(corners.UpperLeft, corners.LowerLeft, 0f, 0f);
      var shape = new SlabF(rectangle, skin.Shape.Thickness, corners);
      var labelBody = new Capsule(shape, skin.Shape.Bar);
      labelBody.Draw(context.Graphics, shade, skin);

      var fullBounds = shape.Apex;

      // Draw name text on the left portion of the label area
      string name = Owner.DisplayName ?? string.Empty;
      if (!string.IsNullOrWhiteSpace(name) && _nameTextWidth > 0)
      {
        // Name sits 4 in from the left edge and the delay is right-aligned 4 in from the right
        // edge, using the padding budget reserved in Layout.
        var nameRect = new RectangleF(fullBounds.X + 4f, fullBounds.Y, _nameTextWidth, fullBounds.Height);
        context.Graphics.DrawTextInFrame(skin.Shape.FontWord, shade.Text, name, nameRect, global::Eto.Forms.TextAlignment.Left);
      }

      // Draw delay text on the right portion of the label area
      string delayText = Owner.DelayDisplayText;
      if (!string.IsNullOrWhiteSpace(delayText) && _delayTextWidth > 0)
      {
        var delayRect = new RectangleF(fullBounds.Right - _delayTextWidth - 4f, fullBounds.Y, _delayTextWidth, fullBounds.Height);
        // Delay text color is moved halfway toward the apex color so it reads differently from the
        // name.
        context.Graphics.DrawTextInFrame(skin.Shape.FontCode, shade.Text.MoveTo(shade.Apex, 0.5f, true), delayText, delayRect, global::Eto.Forms.TextAlignment.Right);
      }
    }

    private void DrawRunButton(Context context, Skin skin, Shade shade)
    {
      var spot = Stack[IxRun];
      float width = skin.Shape.Thickness;
      // Press is checked after hover, so a pressed button shows the press shade. Pressing also
      // adjusts the spot by the thickness and draws the slab with zero thickness.
      if (HoverIndex == IxRun)
        shade = new Shade(OpenColor.Blue3);
      if (PressIndex == IxRun)
      {
        shade = new Shade(OpenColor.Blue4);
        spot = spot.AdjustSides(0f, -width, 0f, 0f);
        width = 0f;
      }
      var shape = new SlabF(spot, width, 0f);
      context.Graphics.DrawShape(shape, shade);

      var context2 = new IconContext(context, shape.Apex, shade.Apex);
      // Manual mode returns here, so the wire animation is not retargeted while the timer is
      // manual.
      if (Owner.Manual)
      {
        _iconManual.Draw(context2);
        return;
      }
      if (!Owner.Running)
        _iconPlay.Draw(context2);
      else
        _iconPause.Draw(context2);

      float wireValue = Owner.Running ? 1f : 0f;
      // Value1 is compared with the running state; on a mismatch the new value is pushed into the
      // animation and the control is invalidated so it keeps animating.
      if (_uxWire.Value1 != wireValue)
      {
        _uxWire += wireValue;
        context.Invalidate();
      }
    }

    private void DrawLink(Context context, Skin skin, Shade shade)
    {
      var rectangle = Stack[IxLink];
      // Zeroes the first two radii and passes null for the others, leaving only the corners on the
      // outer edge of the rightmost cell rounded.
      var corners = skin.Shape.Corners.WithRadii(0, 0, null, null);
      using (var shape = rectangle.ToRoundedRectangle(corners))
      {
        context.Graphics.FillPath(shade.Edge, shape);
        context.Graphics.DrawPath(shade.Edge, shape);
      }
      // Takes the shape thickness off one side before the count is centered in the cell.
      rectangle = rectangle.AdjustSides(0, 0, 0, -skin.Shape.Thickness);
      string countText = FormatTargetCount(_causalCount);
      context.Graphics.DrawTextInFrame(skin.Shape.FontCode, shade.Apex, countText, rectangle, global::Eto.Forms.TextAlignment.Center);
    }

    /// <summary>
    /// Keeps the tab text to at most two characters: 7 gives "7", 12 gives "9+".
    /// </summary>
    private static string FormatTargetCount(int count)
    {
      if (count >= 10)
        return "9+";
      return count.ToString();
    }

    // ====== Mark API ================================================

    internal bool IsMarked(Guid targetId) => _markedTargets.Contains(targetId);

    /// <summary>
    /// HashSet Add and Remove return false for a duplicate or absent id, so the owner is notified
    /// only on a real change.
    /// </summary>
    internal void Mark(Guid targetId)
    {
      if (_markedTargets.Add(targetId))
        Owner.OnDisplayChanged();
    }

    internal void Unmark(Guid targetId)
    {
      if (_markedTargets.Remove(targetId))
        Owner.OnDisplayChanged();
    }

    internal void ClearMarks()
    {
      if (_markedTargets.Count > 0)
      {
        _markedTargets.Clear();
        Owner.OnDisplayChanged();
      }
    }

    // ====== Context menu on the link tab ============================

    internal void ShowLinkContextMenu()
    {
      // Without a document there is nothing to resolve targets against, so no menu is shown.
      // Remove entries come first, then add entries.
      var timer = Owner;
      var doc = timer.Document;
      if (doc is null)
        return;

      var menu = new ContextMenu();
      PopulateRemoveTargets(menu.Items, timer, doc);
      PopulateAddCandidates(menu.Items, timer, doc);
      // ClearMarks notifies only when something was marked; the extra OnDisplayChanged repaints on
      // every close.
      menu.Closed += (_, _) =>
      {
        ClearMarks();
        Owner.OnDisplayChanged();
      };
      menu.Show();
    }

    /// <summary>
    /// Every target id that resolves in the document becomes a remove command. Ids that no longer
    /// resolve are gathered into deadIds and offered together as one cleanup command.
    /// </summary>
    private void PopulateRemoveTargets(MenuItemCollection items, TimerObject timer, Document doc)
    {
      bool labelAdded = false;
      var deadIds = new List<Guid>();
      foreach (var targetId in timer.TargetIds)
      {
        var target = doc.Objects.Find(targetId);
        if (target is null)
        {
          deadIds.Add(targetId);
          continue;
        }
        string label = target.DisplayName;
        // Label falls back from DisplayName to Nomen.Name to «unnamed».
        if (string.IsNullOrWhiteSpace(label))
          label = target.Nomen.Name;
        if (string.IsNullOrWhiteSpace(label))
          label = "«unnamed»";

        // Copies into locals so each command's lambda keeps its own id and label.
        var capturedId = targetId;
        string removeLabel = label;
        var removeCmd = Cmd.Create(
          label,
          $"Remove the causal link to '{removeLabel}'.",
          (_, _) =>
          {
            Owner.AddTargetUndoRecord("Remove");
            timer.RemoveTarget(capturedId);
            Owner.OnDisplayChanged();
          });
        EnsureLabel();
        items.Add(removeCmd);
      }

      // Offer a "remove all dead targets" option
      if (deadIds.Count > 0)
      {
        EnsureLabel();
        Owner.AddTargetUndoRecord("Clean");
        // Only the wording differs between one and several; both commands remove every id in
        // deadIds.
        if (deadIds.Count == 1)
        {
          items.Add(Cmd.Create(
            "1 Invalid Target",
            "Remove an invalid targets which no longer resolves to an object in this document.",
            (_, _) => { foreach (var id in deadIds) timer.RemoveTarget(id); Owner.OnDisplayChanged(); }));
        }
        else
        {
          items.Add(Cmd.Create(
            $"{deadIds.Count} Invalid Targets",
            $"Remove {deadIds.Count} invalid targets that no longer resolve to objects within this document.",
            (_, _) => { foreach (var id in deadIds) timer.RemoveTarget(id); Owner.OnDisplayChanged(); }));
        }
      }

      // Adds the header lazily, at most once, so no header appears when there are no remove
      // entries.
      void EnsureLabel()
      {
        if (!labelAdded)
        {
          labelAdded = true;
          items.AddLabel("Remove Targets:");
        }
      }
    }

    /// <summary>
    /// Candidates are active objects with attributes that are not already targets, ranked by
    /// distance from the timer's middle-right to their middle-left. Leftward offsets count triple:
    /// dx = -10, dy = 0 gives 30, while dx = +10 gives 10, so objects to the right rank first.
    /// </summary>
    private void PopulateAddCandidates(MenuItemCollection items, TimerObject timer, Document doc)
    {
      var timerBounds = Bounds;
      var pivot = timerBounds.MiddleRight;
      var candidates = new List<(float distance, ActiveObject obj)>();
      foreach (var obj in doc.Objects.ForwardsOfT<ActiveObject>())
      {
        if (timer.IsTarget(obj.InstanceId))
          continue;
        var attrs = obj.Attributes;
        if (attrs is null)
          continue;
        var otherBounds = attrs.Bounds;
        float dx = otherBounds.MiddleLeft.X - pivot.X;
        float dy = otherBounds.MiddleLeft.Y - pivot.Y;
        float adx = dx < 0 ? -dx * 3f : dx;
        float dist = (float)Math.Sqrt(adx * adx + dy * dy);
        candidates.Add((dist, obj));
      }
      // Sorted ascending so the first MaxAddCandidates entries are the nearest.
      candidates.Sort((a, b) => a.distance.CompareTo(b.distance));
      if (candidates.Count == 0)
        return;

      bool labelAdded = false;
      int max = Math.Min(MaxAddCandidates, candidates.Count);
      for (int i = 0; i < max; i++)
      {
        var obj = candidates[i].obj;
        string label = obj.DisplayName;
        if (string.IsNullOrWhiteSpace(label))
          label = obj.Nomen.Name;
        if (string.IsNullOrWhiteSpace(label))
          label = "«unnamed»";

        var capturedId = obj.InstanceId;
        string addLabel = label;
        var addCmd = Cmd.Create(
          label,
          $"Add a causal link to '{addLabel}'.",
          (_, _) =>
          {
            Owner.AddTargetUndoRecord("Add");
            timer.AddTarget(capturedId);
          });
        EnsureLabel();
        items.Add(addCmd);
      }

      void EnsureLabel()
      {
        if (!labelAdded)
        {
          labelAdded = true;
          // A separator goes in only when remove entries already filled the menu.
          if (items.Count > 0)
            items.AddSeparator();
          items.AddLabel("Add Targets:");
        }
      }
    }

    /// <summary>
    /// Draws a wire from the timer's middle-right to each target's bounds and recounts _causalCount
    /// for the link tab.
    /// </summary>
    internal void DrawCausalWires(ControlGraphics graphics, Skin skin)
    {
      var shade = skin.Shades[Owner];
      _causalCount = 0;
      var pivot = Bounds.MiddleRight;
      using (var pen = new Pen(shade.Edge)
      {
        Thickness = 2f,
        LineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round,
      })
      {
        var progress = graphics.AssociatedControl.Animate(_uxWire);
        // Dash pattern follows the wire animation: progress 0 gives offset 0 and dashes [1, 4]
        // (short dashes, long gaps), progress 1 gives offset 1.5 and dashes [4, 1] (long dashes,
        // short gaps).
        var style = new DashStyle(1.5f * progress, new[] { 1 + 3f * progress, 4 - 3f * progress, });
        pen.DashStyle = style;
        using (var markedPen = new Pen(skin.Messaging.Error)
        {
          Thickness = 3f,
          LineCap = PenLineCap.Round,
          LineJoin = PenLineJoin.Round,
        })
        {
          // Marked targets use this thicker error-colored pen with an even 2-on, 2-off dash
          // instead of the animated one.
          markedPen.SetDash(2f, 2f);
          foreach (var target in Owner.Targets)
          {
            _causalCount++;
            Pen usePen = _markedTargets.Contains(target.InstanceId) ? markedPen : pen;
            var wire = new CausalWire(pivot, target.Attributes.Bounds);
            using (var path = wire.CreateGraphicsPath())
              graphics.Content.DrawPath(usePen, path);
          }
        }
      }
    }

    /// <summary>
    /// Drives hover and press feedback on the run button, toggles or triggers
    /// the timer on click, and starts causal linking or the target menu
    /// from the link tab.
    /// </summary>
    private sealed class TimerResponder : Responses
    {
      private readonly TimerAttributes _atts;

      public TimerResponder(TimerAttributes atts)
        : base(CoordinateSystem.Content)
      {
        _atts = atts;
      }

      /// <summary>
      /// Leaving clears both indices so no stale highlight or pending press survives.
      /// </summary>
      public override void MouseLeave()
      {
        _atts.HoverIndex = -1;
        _atts.PressIndex = -1;
      }

      public override void MouseOver(ResponseMouseArgs e)
      {
        if (_atts.Stack[IxRun].Contains(e.ContentLocation))
        {
          _atts.HoverIndex = IxRun;
          return;
        }

        _atts.HoverIndex = -1;
      }

      /// <summary>
      /// A primary press on the run cell captures the mouse so MouseUp still arrives outside the
      /// cell. A primary press on the link tab pushes a causal link interaction only when an editor
      /// canvas exists. An alternate press on the link tab opens the target menu; anything else
      /// goes to the base.
      /// </summary>
      public override Response MouseDown(ResponseMouseArgs e)
      {
        if (e.Buttons == MouseButtons.Primary)
        {
          if (_atts.Stack[IxRun].Contains(e.ContentLocation))
          {
            _atts.PressIndex = IxRun;
            return Response.Capture;
          }
          if (_atts.Stack[IxLink].Contains(e.ContentLocation))
          {
            var canvas = Editor.Instance?.Canvas;
            if (canvas is not null)
            {
              canvas.PushFocus(new CausalLinkInteraction(canvas, _atts.Owner));
              return Response.Handled;
            }
          }
        }
        else if (e.Buttons == MouseButtons.Alternate)
        {
          if (_atts.Stack[IxLink].Contains(e.ContentLocation))
          {
            _atts.ShowLinkContextMenu();
            return Response.Handled;
          }
        }
        return base.MouseDown(e);
      }

      /// <summary>
      /// A click acts only when the press began on the run cell and the release is still inside it,
      /// so releasing elsewhere cancels. In manual mode the document solution is stopped before
      /// TriggerOnce; otherwise Running is toggled. Every primary release clears the press and
      /// releases the capture.
      /// </summary>
      public override Response MouseUp(ResponseMouseArgs e)
      {
        if (e.Buttons == MouseButtons.Primary)
        {
          var timer = _atts.Owner;
          if (_atts.PressIndex == IxRun)
          {
            if (_atts.Stack[IxRun].Contains(e.ContentLocation))
            {
              if (timer.Manual)
              {
                var solution = timer.Document?.Solution;
                solution?.Stop();
                timer.TriggerOnce();
              }
              else
              {
                timer.Running = !timer.Running;
              }
              _atts.InvalidateDisplay();
            }
          }

          _atts.PressIndex = -1;
          return Response.Release;
        }
        return base.MouseUp(e);
      }
    }
  }
}
