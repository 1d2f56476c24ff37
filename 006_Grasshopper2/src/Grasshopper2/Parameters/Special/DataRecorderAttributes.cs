/*
 * Draws a data recorder on the canvas and turns clicks on it into recorder actions. Layout splits
 * the object into five columns: modifier icons, name, a record/pause button, a clear button and a
 * valence readout. The Ix constants index those columns in Stack. Layout runs only when
 * InvalidateLayout has marked it dirty, and Draw calls it first so Stack is current before
 * anything uses it. The nested responder tracks which button is hovered or pressed through
 * HoverIndex and PressIndex, redraws when either changes, and on release either toggles Paused
 * (with an undo record) or wipes the recorded data.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using ArrayEx = Grasshopper2.Extensions.ArrayEx;
using StandardLayout = Grasshopper2.Doc.Attributes.StandardLayout;

namespace Grasshopper2.Parameters.Special
{
  public sealed class DataRecorderAttributes : Attributes<DataRecorderObject>, IParameterAttributes
  {
    private static IIcon _iconRecord = AbstractIcon.FromName("Record");
    private static IIcon _iconPause = AbstractIcon.FromName("Pause");
    private static IIcon _iconClear = AbstractIcon.FromName("Clear");

    /// <summary>
    /// Starts dirty so the first Draw builds Stack before any hit test or tooltip reads it.
    /// </summary>
    private bool _layoutDirty = true;
    /// <summary>
    /// Both hold an Ix constant, or -1 for none; only IxRecd and IxClr are ever assigned.
    /// </summary>
    private int _hoverIndex = -1, _pressIndex = -1;
    /// <summary>
    /// Hit boxes of the modifier icons, filled by DrawIconsAndName on each draw and read back by
    /// ShowTooltipAt.
    /// </summary>
    private RectangleF[]? _iconBoxes;
    private const int IxMods = 0;
    private const int IxName = 1;
    private const int IxRecd = 2;
    private const int IxClr = 3;
    private const int IxVal  = 4;

    public DataRecorderAttributes(DataRecorderObject owner) : base(owner) { Responder = new RecorderResponder(this); }

    public Responses Responder { get; }

    public override void InvalidateLayout() => _layoutDirty = true;

    public override void Layout(Shape shape)
    {
      // Only rebuild the layout when the "dirty" bit is set, and consume it.
      if (!_layoutDirty) return;
      _layoutDirty = false;

      // Column widths are measured from the current modifiers and display name, so
      // InvalidateLayout must be called when either changes.
      float modifiersWidth = StandardLayout.MeasureModifierIcons(Owner.ModifierIcons).Width;
      float nameWidth = (float) Math.Ceiling(shape.FontWord.MeasureString(Owner.DisplayName).Width);

      // The 8 units of padding are added only when there is a name; the width is then raised to at
      // least the left grip width so the grip still has room. A name measuring 37.2 becomes 38,
      // then 46.
      if (nameWidth > 0)
        nameWidth += 8;

      nameWidth = Math.Max(nameWidth, shape.Corners.LeftGripWidth);

      // Sizes the valence column for its text once the frame count reaches the limit: a limit of
      // 1000 measures "1000/1000".
      string  restrictionText  = Owner.FrameLimit + "/" + Owner.FrameLimit;
      int     restrictionWidth = (int)Math.Ceiling(shape.FontCode.MeasureString(restrictionText).Width);
      restrictionWidth += 8;

      const int buttonWidth = 20;
      // The five widths after the value that follows Pivot are the columns in the same order as
      // IxMods through IxVal.
      Stack = StackF.CreateFromTopLeft(Pivot, buttonWidth + shape.Thickness, modifiersWidth, nameWidth,
        buttonWidth, buttonWidth, restrictionWidth);
      Bounds = Stack.Bounds;
    }

    public bool HasInlet => true;

    public bool HasOutlet => true;

    /// <summary>
    /// Plugs sit 10 units below the top edge; the draw methods pass the same Y to their plugs, so
    /// wires and plugs line up.
    /// </summary>
    public PointF Inlet => new PointF(Bounds.Left, Bounds.Top + 10);

    public PointF Outlet => new PointF(Bounds.Right, Bounds.Top + 10);

    IParameter IParameterAttributes.Owner => Owner;

    public override bool ShowTooltipAt(PointF point)
    {
      // Record/pause toggle: title and icon follow the current state.
      if (Stack[IxRecd].Contains(point))
      {
        if (Owner.Paused) Frame.Show(_iconPause,  "Paused", "This recorder is currently paused and does not accumulate new data.");
        else              Frame.Show(_iconRecord, "Recording", "This recorder is currently recording new data.");
        return true;
      }

      // Clear button: description above, with recording statistics below.
      if (Stack[IxClr].Contains(point))
      {
        Owner.Statistics(out int frames, out int twigs, out int items);
        LazyStrings[] statistics =
        {
          new LazyStrings("Recorded Frames", frames.ToString()),
          new LazyStrings("Recorded Twigs",  twigs.ToString()),
          new LazyStrings("Recorded Items",  items.ToString())
        };
        Frame.Show(_iconClear, "Wipe Data", "Wipe all data recorded up to this point. This operation is not undo-able.", statistics);
        return true;
      }

      // _iconBoxes is written while drawing, so the count check skips icon tooltips when the
      // modifier list changed after the last draw.
      if (Stack[IxMods].Contains(point) && _iconBoxes is { } boxes && Owner.ModifierIcons is { } mods && mods.Count == boxes.Length)
      {
        for (int i = 0; i < mods.Count; i++)
        {
          if (!boxes[i].Contains(point)) continue;
          Frame.Show(mods.Icon(i), mods.Name(i), mods.Info(i));
          return true;
        }
      }

      // Fall back to the default tooltip content, decorating the title with the valence.
      if (!DefaultTooltipContent(point,
            out IIcon? icon, out string title, out string message, out object content,
            out bool showPrompt, out bool enabled))
        return false;

      // A null content, or content of another type, gives null statistics; the valence, e.g.
      // "12/1000", is then added to the title.
      LazyStrings[]? statistics2 = content as LazyStrings[];
      title += " (" + Owner.Valence + ")";
      Frame.Show(icon, title, message, statistics2, showPrompt, enabled);
      return true;
    }

    /// <summary>
    /// The setter redraws only on a real change, so repeated mouse-over events with the same index
    /// trigger no redraws.
    /// </summary>
    private int HoverIndex
    {
      get => _hoverIndex;
      set
      {
        if (value == _hoverIndex) return;
        _hoverIndex = value;
        InvalidateDisplay();
      }
    }

    private int PressIndex
    {
      get => _pressIndex;
      set
      {
        if (value == _pressIndex) return;
        _pressIndex = value;
        InvalidateDisplay();
      }
    }

    public override void Draw(Context context, Skin skin)
    {
      // Layout is a no-op unless marked dirty, so calling it on every draw is cheap.
      Layout(skin.Shape);

      Shade shade = skin.Shades[Owner];

      DrawIconsAndName(context, skin, shade);
      DrawRecordButton(context, skin, shade);
      DrawClearButton(context, skin, shade);
      DrawValence(context, skin, shade);
    }

    private void DrawIconsAndName(Context context, Skin skin, Shade shade)
    {
      var  modifiersBounds = Stack[IxMods];
      var  nameBounds      = Stack[IxName];
      var  corners         = skin.Shape.Corners;
      // Only the left corners are rounded; the right edge of the group joins the record button.
      corners              = new CornerRadii(corners.UpperLeft, corners.LowerLeft, 0.0f, 0.0f);
      var  group           = new Capsule(new SlabF(RectangleF.Union(modifiersBounds, nameBounds), skin.Shape.Thickness, corners), skin.Shape.Bar);
      group.AddInputPlug(Inlet.Y, GripKind.Normal);
      group.Draw(context.Graphics, shade, skin);

      // Reset on every draw so tooltips never use boxes from an older modifier set. It stays empty
      // when there are no modifiers or the column has no width.
      _iconBoxes = Array.Empty<RectangleF>();
      ModifierIcons? modifiers = Owner.ModifierIcons;
      if (modifiers.Count > 0 && modifiersBounds.Width > 0)
        _iconBoxes = StandardLayout.DrawModifierIcons(context, modifiers, shade.Apex, modifiersBounds, true);

      string? name = Owner.DisplayName;
      if (!String.IsNullOrWhiteSpace(name) && nameBounds.Width > 0)
      {
        // Trims the name frame by the shape thickness on the fourth side before the name is
        // centered in it.
        nameBounds = nameBounds.AdjustSides(0.0f, 0.0f, 0.0f, -skin.Shape.Thickness);
        context.Graphics.DrawTextInFrame(skin.Shape.FontWord, shade.Text, name, nameBounds, TextAlignment.Center);
      }
    }

    private void DrawRecordButton(Context context, Skin skin, Shade shade)
    {
      var bounds = Stack[IxRecd];
      float dep  = skin.Shape.Thickness;

      // Press overrides hover: if both point here, the darker press colour wins.
      if (HoverIndex == IxRecd) shade = new Shade(OpenColor.Blue3);
      if (PressIndex == IxRecd)
      {
        shade = new Shade(OpenColor.Blue4);
        // When pressed, the slab loses its depth and its bounds move by that depth on the second
        // side, so the button looks pushed in.
        bounds = bounds.AdjustSides(0.0f, -dep, 0.0f, 0.0f);
        dep = 0.0f;
      }

      var slab = new SlabF(bounds, dep, 0.0f);
      context.Graphics.DrawShape(slab, shade);

      var context2 = new IconContext(context, slab.Apex, shade.Apex);
      if (Owner.Paused) _iconPause.Draw(context2);
      else              _iconRecord.Draw(context2);
    }

    private void DrawClearButton(Context context, Skin skin, Shade shade)
    {
      var bounds = Stack[IxClr];
      float dep  = skin.Shape.Thickness;

      if (HoverIndex == IxClr) shade = new Shade(OpenColor.Blue3);
      if (PressIndex == IxClr)
      {
        shade = new Shade(OpenColor.Blue4);
        bounds = bounds.AdjustSides(0.0f, -dep, 0.0f, 0.0f);
        dep = 0.0f;
      }

      var slab = new SlabF(bounds, dep, 0.0f);
      context.Graphics.DrawShape(slab, shade);

      var context2 = new IconContext(context, slab.Apex, shade.Apex);
      _iconClear.Draw(context2);
    }

    private void DrawValence(Context context, Skin skin, Shade shade)
    {
      var  bounds = Stack[IxVal];
      var  corners        = skin.Shape.Corners;
      // Mirrors DrawIconsAndName: only the right corners are rounded, closing the object's outline
      // on the outlet side.
      corners             = new CornerRadii(0.0f, 0.0f, corners.UpperRight, corners.LowerRight);
      var slab            = new SlabF(bounds, skin.Shape.Thickness, corners);
      var group           = new Capsule(slab, skin.Shape.Bar);
      group.AddOutputPlug(Outlet.Y, GripKind.Normal);
      group.Draw(context.Graphics, shade, skin);

      // The valence text colour is moved halfway toward the apex colour, which mutes it against
      // the name.
      context.Graphics.DrawTextInFrame(skin.Shape.FontCode, shade.Text.MoveTo(shade.Apex, 0.5f), Owner.Valence, slab.Apex, TextAlignment.Center);
    }

    private sealed class RecorderResponder : Responses
    {
      private readonly DataRecorderAttributes _atts;

      public RecorderResponder(DataRecorderAttributes atts) : base(CoordinateSystem.Content) { _atts = atts; }

      /// <summary>
      /// Leaving the object clears both states, so a press dragged off the object never fires on a
      /// later release.
      /// </summary>
      public override void MouseLeave() { _atts.HoverIndex = -1; _atts.PressIndex = -1; }

      public override void MouseOver(ResponseMouseArgs e)
      {
        // Only the two buttons react to hover; everything else resets HoverIndex to -1.
        if (_atts.Stack[IxRecd].Contains(e.ContentLocation)) _atts.HoverIndex = IxRecd;
        else if (_atts.Stack[IxClr].Contains(e.ContentLocation)) _atts.HoverIndex = IxClr;
        else _atts.HoverIndex = -1;
      }

      public override Response MouseDown(ResponseMouseArgs e)
      {
        if (e.Buttons != MouseButtons.Primary) return base.MouseDown(e);

        // Capture makes the release come back to this responder even if the pointer has moved off
        // the button.
        if (_atts.Stack[IxRecd].Contains(e.ContentLocation)) { _atts.PressIndex = IxRecd; return Response.Capture; }
        if (_atts.Stack[IxClr].Contains(e.ContentLocation))  { _atts.PressIndex = IxClr;  return Response.Capture; }

        return base.MouseDown(e);
      }

      public override Response MouseUp(ResponseMouseArgs e)
      {
        if (e.Buttons != MouseButtons.Primary) return base.MouseUp(e);

        DataRecorderObject owner = _atts.Owner;
        // An action fires only if the release lands on the same button that was pressed, so
        // dragging off cancels it.
        if (_atts.PressIndex == IxRecd && _atts.Stack[IxRecd].Contains(e.ContentLocation))
        {
          // The undo record is added before Paused flips, while it still holds the old value. The
          // verb follows the current state: a paused recorder gets "Resume".
          var effect = new CustomValueAction(owner, nameof(DataRecorderObject.Paused), Effects.ExpireSolution);
          if (owner.Paused)
            owner.AddUndoRecord(new VerbNoun("Resume", "Recorder"), effect);
          else
            owner.AddUndoRecord(new VerbNoun("Pause", "Recorder"), effect);
          owner.Paused = !owner.Paused;
        }
        else if (_atts.PressIndex == IxClr && _atts.Stack[IxClr].Contains(e.ContentLocation))
        {
          // Clearing adds no undo record. The delayed expire re-solves so downstream objects get
          // the now empty output.
          owner.ClearRecordedData();
          owner.Document?.Solution.DelayedExpire(owner);
        }

        // Any primary release ends the press and releases capture, whether or not an action fired.
        _atts.PressIndex = -1;
        return Response.Release;
      }
    }
  }
}
