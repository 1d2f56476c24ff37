/*
 * Draws a preset picker object and handles its mouse input in two modes, chosen by
 * Owner.MultiSelect. In single mode the bounds split into a previous-arrow box, a name box and a
 * next-arrow box, and clicks on the arrows step the owner's selection. In multi mode a shared
 * layout holds two marker stacks, the available presets (Stack0) and the selected ones (Stack1),
 * with a scrollbar each. A press picks a Mode, drags update the stack or a scroll value, and
 * release resets the mode. Each drag step that changes the selected order writes the names to
 * Owner.UserNames, with at most one undo record per primary press.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Special;

internal sealed class PresetPickerAttributes : UserInputAttributes<PresetPickerObject>
{
    /// <summary>
    /// What the current primary-button press is doing in multi mode: nothing, scrolling one of the
    /// two lists, or dragging a marker.
    /// </summary>
    private enum Mode
    {
        None,
        Scroll0,
        Scroll1,
        Drag
    }

    private Mode _mode = Mode.None;
    private PointF _mouseDown;
    /// <summary>
    /// When scrolling, Width holds the scroll value at press time. When dragging, it holds the
    /// offset from the pointer to the marker's top-left corner.
    /// </summary>
    private SizeF _mouseOffset;
    private readonly PresetMarkerLayout _layout;
    /// <summary>
    /// Set on each primary press and cleared by the first recorded undo, so a whole drag gesture
    /// yields one undo step.
    /// </summary>
    private bool _recordUndo = true;

    public PresetPickerAttributes(PresetPickerObject owner)
      : base(owner, 1)
    {
        _layout = new PresetMarkerLayout(owner);
        owner.AvailablePresetsChanged += OwnerChangedHandler;
        owner.SelectedPresetsChanged += OwnerChangedHandler;
    }

    private void OwnerChangedHandler(object? sender, EventArgs e)
    {
        // The layout is rebuilt only when it no longer matches the owner's presets, and then the
        // host is told to re-lay out.
        if (!_layout.StillValid())
        {
            _layout.Recreate();
            InvalidateLayout();
            Owner.OnLayoutChanged();
        }
    }

    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
        if (e.Buttons == MouseButtons.Primary)
            _recordUndo = true;

        if (Owner.MultiSelect)
            return MouseDownMulti(e);

        if (e.Buttons == MouseButtons.Primary)
        {
            // Presses on the arrows are reported as handled, while the selection itself is stepped
            // in HostMouseSingleClick.
            if (PrevBox.Contains(e.ContentLocation, 0f) || NextBox.Contains(e.ContentLocation, 0f))
                return Response.Handled;
        }
        return Response.Ignored;
    }

    protected override Response HostMouseSingleClick(ResponseMouseArgs e)
    {
        if (Owner.MultiSelect)
            return Response.Ignored;

        if (PrevBox.Contains(e.ContentLocation, 0f))
        {
            Owner.SelectPrev();
            return Response.Handled;
        }
        if (NextBox.Contains(e.ContentLocation, 0f))
        {
            Owner.SelectNext();
            return Response.Handled;
        }
        return Response.Ignored;
    }

    private Response MouseDownMulti(ResponseMouseArgs e)
    {
        if (e.Buttons != MouseButtons.Primary)
            return Response.Ignored;

        _mouseDown = e.ContentLocation;

        var l = _layout;
        if (l is null)
            return Response.Ignored;

        // Any drag left over from an earlier press is released before deciding what this press
        // does.
        if (l.Stack1.EndDrag() is not null)
            _mode = Mode.None;

        // A rail width of 1 or less is treated as no scrollbar, so that area is not hit-tested. A
        // press on the rail but off the grip is swallowed without scrolling.
        if (l.Scroll0Rail.Width > 1f)
        {
            if (l.Scroll0Rail.Contains(_mouseDown))
            {
                if (l.Scroll0Grip.Contains(_mouseDown))
                {
                    _mode = Mode.Scroll0;
                    // The scroll value at press time is kept, so pointer movement is applied
                    // relative to it rather than to the current value.
                    _mouseOffset = new SizeF(Owner.Scroll0, Owner.Scroll0);
                    return Response.Capture;
                }
                return Response.Handled;
            }
        }
        if (l.Scroll1Rail.Width > 1f)
        {
            if (l.Scroll1Rail.Contains(_mouseDown))
            {
                if (l.Scroll1Grip.Contains(_mouseDown))
                {
                    _mode = Mode.Scroll1;
                    _mouseOffset = new SizeF(Owner.Scroll1, Owner.Scroll1);
                    return Response.Capture;
                }
                return Response.Handled;
            }
        }

        if (l.Stack0.Column.Contains(_mouseDown))
        {
            var marker = l.Stack0.MarkerAt(e.ContentLocation);
            if (marker is not null)
            {
                _mode = Mode.Drag;
                // The offset from the pointer to the marker's corner lets the marker follow the
                // pointer without jumping to it.
                _mouseOffset = e.ContentLocation.SizeTo(marker.Bounds.Location);
                // A press on an available preset drags a new marker for the same preset into the
                // selected stack. Index -2 marks it as not yet in that list, so ContinueDrag
                // inserts it once the pointer enters that column.
                var drag = new PresetMarker(marker.Preset, -2);
                l.Stack1.BeginDrag(drag, e.ContentLocation, _mouseOffset);
                return Response.Capture;
            }
        }

        if (l.Stack1.Column.Contains(_mouseDown))
        {
            var marker = l.Stack1.MarkerAt(e.ContentLocation);
            if (marker is not null)
            {
                _mode = Mode.Drag;
                _mouseOffset = e.ContentLocation.SizeTo(marker.Bounds.Location);
                // Selected markers are dragged in place, and moving one outside the column removes
                // it from the selection.
                l.Stack1.BeginDrag(marker, e.ContentLocation, _mouseOffset);
                return Response.Capture;
            }
        }
        return Response.Ignored;
    }

    protected override Response HostMouseDrag(ResponseMouseArgs e)
    {
        if (Owner.MultiSelect)
            return MouseMoveMulti(e);
        return Response.Ignored;
    }

    private Response MouseMoveMulti(ResponseMouseArgs e)
    {
        if (_mode == Mode.Drag)
        {
            // The drag has already ended, so capture is released.
            if (_layout.Stack1.DraggingMarker is null)
            {
                _mode = Mode.None;
                return Response.Release;
            }
            // Only a change in selected order or membership updates the owner's names, expires it
            // and starts a regular solution. Plain movement only reports a layout change.
            if (_layout.Stack1.ContinueDrag(e.ContentLocation, _mouseOffset))
            {
                // The undo record is taken before UserNames is overwritten, so it stores the
                // previous selection.
                RecordSelectionUndo();
                Owner.UserNames = _layout.Stack1.Presets.Convert(m => m.Name);
                Owner.Expire();
                Owner.Document?.Solution.Start(SolutionMode.Regular);
            }
            else
            {
                Owner.OnLayoutChanged();
            }
            return Response.Capture;
        }
        if (_mode == Mode.Scroll0)
        {
            // Pointer travel is divided by the free rail length, so moving the grip across that
            // whole length changes scroll by 1. Example: rail 100, grip 20 and pointer moved down
            // 40 add 0.5 to the scroll value at press time.
            float dy = e.ContentLocation.Y - _mouseDown.Y;
            dy /= (_layout.Scroll0Rail.Height - _layout.Scroll0Grip.Height);
            Owner.Scroll0 = _mouseOffset.Width + dy;
            return Response.Capture;
        }
        if (_mode == Mode.Scroll1)
        {
            float dy = e.ContentLocation.Y - _mouseDown.Y;
            dy /= (_layout.Scroll1Rail.Height - _layout.Scroll1Grip.Height);
            Owner.Scroll1 = _mouseOffset.Width + dy;
            return Response.Capture;
        }
        return Response.Release;
    }

    protected override void HostMouseOver(ResponseMouseArgs e)
    {
        if (Owner.MultiSelect)
        {
            // Hover highlighting only applies to the single-mode arrows: 0 is the previous arrow,
            // 1 the next, and -1 none.
            OverIndex = -1;
            return;
        }
        if (PrevBox.Contains(e.ContentLocation))
        {
            OverIndex = 0;
            return;
        }

        if (NextBox.Contains(e.ContentLocation))
        {
            OverIndex = 1;
            return;
        }

        OverIndex = -1;
    }

    protected override void HostMouseLeave()
    {
        OverIndex = -1;
    }

    protected override Response HostMouseUp(ResponseMouseArgs e)
    {
        if (Owner.MultiSelect)
            return MouseUpMulti(e);
        return Response.Ignored;
    }

    private Response MouseUpMulti(ResponseMouseArgs e)
    {
        if (e.Buttons == MouseButtons.Primary)
        {
            if (_mode == Mode.Drag)
            {
                // The marker stays wherever the last ContinueDrag put it. This only clears the
                // dragging state and asks for a layout update.
                _layout.Stack1.EndDrag();
                Owner.OnLayoutChanged();
            }

            _mode = Mode.None;
            _mouseDown = PointF.Empty;
            _mouseOffset = SizeF.Empty;
            return Response.Release;
        }
        return Response.Ignored;
    }

    private RectangleF PrevBox
    {
        get; set;
    }

    private RectangleF NextBox
    {
        get; set;
    }

    private RectangleF NameBox
    {
        get; set;
    }

    private int _over = -1;
    private int OverIndex
    {
        get
        {
            return _over;
        }
        set
        {
            // A redraw is requested only when the hovered part changes, not on every mouse move.
            if (_over != value)
            {
                _over = value;
                InvalidateDisplay();
            }
        }
    }

    #region Tooltips

    public override bool ShowTooltipAt(PointF point)
    {
        if (!Owner.MultiSelect)
        {
            if (ShowTooltipSingle(point))
                return true;
        }
        if (Owner.MultiSelect)
        {
            if (ShowTooltipMulti(point))
                return true;
        }
        // Falls back to the base tooltip when no part-specific tooltip applies in the current
        // mode.
        return base.ShowTooltipAt(point);
    }

    private bool ShowTooltipSingle(PointF point)
    {
        if (PrevBox.Contains(point, 0f))
        {
            Frame.Show(BackIcon(new Color(0.1f, 0.1f, 0.1f, 1f)), "Previous Preset",
              Owner.CanSelectPrev
              ? "Click to select the previous preset."
              : "The first preset is already selected.");
            return true;
        }

        if (NextBox.Contains(point, 0f))
        {
            Frame.Show(ForeIcon(new Color(0.1f, 0.1f, 0.1f, 1f)), "Next Preset",
              Owner.CanSelectNext
              ? "Click to select the next preset."
              : "The last preset is already selected.");
            return true;
        }
        return false;
    }

    private bool ShowTooltipMulti(PointF point)
    {
        var l = _layout;
        if (l is null)
            return false;
        // Grips narrower than 1 are treated as absent, matching the rail test in MouseDownMulti.
        if (l.Scroll0Grip.Width > 1f)
        {
            if (l.Scroll0Grip.Contains(point))
            {
                Frame.Show(Owner.Icon, "Scroll", "Scroll the list of available presets.");
                return true;
            }
        }
        if (l.Scroll1Grip.Width > 1f)
        {
            if (l.Scroll1Grip.Contains(point))
            {
                Frame.Show(Owner.Icon, "Scroll", "Scroll the list of selected presets.");
                return true;
            }
        }
        {
            var m = l.Stack0.MarkerAt(point);
            if (m is not null)
            {
                string name = m.Preset.Name;
                string info = m.Preset.Info;
                Frame.Show(Owner.Icon, name, info, new LazyStrings("Drag onto the right side to add this preset."));
                return true;
            }
        }
        {
            var m = l.Stack1.MarkerAt(point);
            if (m is not null)
            {
                string name = m.Preset.Name;
                string info = m.Preset.Info;
                Frame.Show(Owner.Icon, name, info, new LazyStrings("Drag to re-order or delete this preset."));
                return true;
            }
        }

        return false;
    }

    #endregion

    #region UserInputAttributes

    protected override void ShowUi()
    {
        Owner.ShowPresetMenu();
    }

    public override bool AllowVerticalResize
    {
        get { return Owner.MultiSelect; }
    }

    public override int MaximumHeightUnits => 50;

    /// <summary>
    /// Switching to multi mode restores the height saved under MultiUnits, or 4 units when nothing
    /// or a single unit was saved. Switching back saves the current height first. Example: multi at
    /// 12 units, then single, stores 12 and uses 1, and multi again restores 12.
    /// </summary>
    internal void UpdateLayoutMode()
    {
        if (Owner.MultiSelect)
        {
            int units = Owner.CustomValues.Get("MultiUnits", 0);
            if (units <= 1)
            {
                VerticalUnits = 4;
                return;
            }
            VerticalUnits = units;
            return;
        }
        else
        {
            Owner.CustomValues.Set("MultiUnits", VerticalUnits);
            VerticalUnits = 1;
        }
    }

    #endregion

    private void RecordSelectionUndo()
    {
        // Only the first call after a primary press records undo, so later changes in the same
        // drag fold into that record.
        if (_recordUndo)
        {
            _recordUndo = false;
            Owner.AddUndoRecord(new VerbNoun("Select", "Presets"),
              new PresetSelectionUndoAction(Owner));
        }
    }

    private IIcon BackIcon(Color colour)
    {
        // A step that cannot be taken gets a faint arrow in the tooltip icon.
        float alpha = Owner.CanSelectPrev ? 1f : 0.2f;
        return StandardIcons.Arrow(colour.WithA(alpha), StandardIcons.ArrowDirection.W);
    }

    private IIcon ForeIcon(Color colour)
    {
        float alpha = Owner.CanSelectNext ? 1f : 0.2f;
        return StandardIcons.Arrow(colour.WithA(alpha), StandardIcons.ArrowDirection.E);
    }

    protected override bool DrawOnTop
    {
        get { return true; }
    }

    protected override void HostingBoundsChanged(RectangleF box)
    {
        // The arrow boxes are squares as tall as the bounds, one at each end, and the name box is
        // inset by that height on both sides. Example: 200×20 bounds at x 0 give arrow boxes at x
        // 0 and 180 and a 160-wide name box.
        PrevBox = new RectangleF(box.X, box.Y, box.Height, box.Height);
        NextBox = new RectangleF(box.Right - box.Height, box.Y, box.Height, box.Height);
        NameBox = box.AdjustSides(-box.Height, 0.0f);
    }

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
        if (Owner.MultiSelect)
        {
            DrawPlural(context, skin, bounds);
            return;
        }
        DrawSingular(context, skin, bounds);
    }

    private void DrawSingular(Context context, Skin skin, RectangleF bounds)
    {
        // Only the first selected preset is shown, and with none selected the word None is drawn
        // instead.
        Owner.SelectedPresets(out var _, out var presets);
        if (presets.IsNullOrEmpty())
        {
            DrawSingularEmpty(context, skin, bounds);
            return;
        }

        if (presets[0].Value is Types.Colour.Gradient gradient)
        {
            DrawSingularGradient(context, skin, bounds, presets[0].Name, gradient);
            return;
        }

        DrawSingularGeneric(context, skin, bounds, presets[0]);
    }

    private void DrawSingularEmpty(Context context, Skin skin, RectangleF bounds)
    {
        var shade = skin.Shades[Owner];
        var italic = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
        context.Graphics.DrawTextInFrame(italic, shade.Text, "None", bounds, TextAlignment.Center);
    }

    private void DrawSingularGradient(Context context, Skin skin, RectangleF bounds, string name,
      Types.Colour.Gradient gradient)
    {
        (double a, double b) = gradient.ApparentDomain;
        // Colours taken just outside the gradient's apparent domain fill the arrow boxes, so the
        // strip appears to continue past the name box.
        var backColour = gradient.ColourAt(a.Prev());
        var foreColour = gradient.ColourAt(b.Next());

        var clip = bounds.AdjustSides(-0.5f);
        context.Graphics.SetClip(clip);
        context.Graphics.FillRectangle(backColour, PrevBox);
        gradient.Draw(context.Graphics, NameBox);
        context.Graphics.FillRectangle(foreColour, NextBox);
        context.Graphics.ResetClip();

        DrawBackArrow(context, backColour);
        DrawForeArrow(context, foreColour);

        var fontLoud = skin.Shape.FontLoud;
        var charWidths = fontLoud.MeasureCharacterRanges(name);
        float width = charWidths.SumTotal(s => s.Width);
        // Trailing characters are dropped until the text fits the name box. If not even one
        // character fits, no name is drawn.
        while (width > NameBox.Width)
        {
            width -= charWidths.Last().Width;
            charWidths = charWidths.RemoveAt(charWidths.Length - 1);
            if (charWidths.Length == 0)
                return;
        }

        float x = NameBox.MiddleX - 0.5f*width;
        float y = NameBox.MiddleY - 0.5f*charWidths[0].Height;
        for (int i = 0; i < charWidths.Length; i++)
        {
            // Each character is coloured to contrast with the gradient under its centre, whose
            // position across the name box maps linearly into the apparent domain. Example: box
            // left 20, width 160, centre at 100 and domain (0,1) give t = 0.5.
            double t = x + 0.5*charWidths[i].Width;
            t = (t - NameBox.Left)/NameBox.Width;
            t = gradient.ApparentDomain.Item1
                + t*(gradient.ApparentDomain.Item2 - gradient.ApparentDomain.Item1);
            var colour = gradient.ColourAt(t);
            context.Graphics.DrawText(fontLoud, colour.Contrast(0.8f), new PointF(x, y), name[i].ToString());
            x += charWidths[i].Width;
        }
    }

    private void DrawSingularGeneric(Context context, Skin skin, RectangleF bounds, IPreset preset)
    {
        Color back;
        Color text;
        // A tinted preset fills the whole area with its tint and uses contrasting text. Otherwise
        // the skin's shade is used and nothing is filled.
        if (preset.Tint.HasValue)
        {
            back = preset.Tint.Value;
            text = back.Contrast(0.8f);
            context.Graphics.FillRectangle(back, bounds.AdjustSides(-0.5f));
        }
        else
        {
            var shade = skin.Shades[Owner];
            back = shade.Apex;
            text = shade.Text;
        }

        DrawBackArrow(context, back);
        DrawForeArrow(context, back);
        var fontLoud = skin.Shape.FontLoud;
        context.Graphics.DrawTextInFrame(fontLoud, text, preset.Name, NameBox, global::Eto.Forms.TextAlignment.Left);
    }

    private void DrawBackArrow(Context context, Color back)
    {
        // The chevron contrasts fully with the background when hovered and half otherwise, and is
        // drawn half transparent when the owner cannot select a previous preset.
        var colour = back.Contrast(OverIndex == 0 ? 1f : 0.5f);
        if (!Owner.CanSelectPrev)
        {
            colour = colour.WithA(0.5f);
        }
        // The tip sits 4 left of the box centre, with arms reaching back 4 and up and down 8,
        // forming a left-pointing chevron.
        var middle = PrevBox.Center.Move(-4, 0);
        using (var pen = new Pen(colour, 5))
        {
            pen.LineCap = PenLineCap.Round;
            pen.LineJoin = PenLineJoin.Miter;
            context.Graphics.DrawLines(pen, new[] {
                middle.Move(+4, -8), middle, middle.Move(+4, +8)
            });
        }
    }

    private void DrawForeArrow(Context context, Color back)
    {
        var colour = back.Contrast(OverIndex == 1 ? 1f : 0.5f);
        if (!Owner.CanSelectNext)
        {
            colour = colour.WithA(0.5f);
        }
        // Mirrors the back arrow: the tip sits 4 right of the centre and points right.
        var middle = NextBox.Center.Move(+4, 0);
        using (var pen = new Pen(colour, 5))
        {
            pen.LineCap = PenLineCap.Round;
            pen.LineJoin = PenLineJoin.Miter;
            context.Graphics.DrawLines(pen, new[] {
                middle.Move(-4, -8), middle, middle.Move(-4, +8)
            });
        }
    }

    private void DrawPlural(Context context, Skin skin, RectangleF bounds)
    {
        var shade = skin.Shades[Owner];
        _layout.Draw(context, bounds, skin.Shape.FontWord, shade);
    }

    /// <summary>
    /// Undo step for the selected preset names. It holds one name array and swaps it with the
    /// owner's, so undo and redo are the same operation.
    /// </summary>
    [IoId("00000000-db78-4b1d-834c-f20de6dec263")]
    public sealed class PresetSelectionUndoAction : ObjectAction<PresetPickerObject>
    {
        public PresetSelectionUndoAction(PresetPickerObject owner)
          : base(owner.InstanceId, Effects.ExpireSolution)
        {
            Names = owner.UserNames;
        }

        public PresetSelectionUndoAction(IReader reader)
          : base(reader)
        {
            // Restores the stored names when the action is read back.
            Names = reader.StringArray(nameof(Names));
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.StringArray(nameof(Names), Names);
        }

        private string[] Names
        {
            get; set;
        }

        protected override void PerformUndoInternalT(Document doc, PresetPickerObject obj)
        {
            // After the swap this action holds the newer names, ready for the next redo or undo.
            string[] current = obj.UserNames;
            string[] stored = Names;
            Names = current;
            obj.UserNames = stored;
        }

        protected override void PerformRedoInternalT(Document doc, PresetPickerObject obj)
        {
            PerformUndoInternalT(doc, obj);
        }
    }
}
