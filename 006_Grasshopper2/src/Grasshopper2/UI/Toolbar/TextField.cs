/*
 * Implements a single-line editable text box for a toolbar, with its own typesetting, hit testing,
 * caret, selection and painting. Each draw runs Layout and then TypesetText, which fill the screen
 * rectangles in _ranges; the mouse handlers then map pointer positions back to caret slots and
 * graphemes through those rectangles, so hit tests use the layout of the last paint. Text changes
 * go through the private Text setter, which raises TextChanged only when the string itself
 * differs. Holding the command modifier while pressing over the text grabs a Yanker, and dragging
 * replaces the text with the values it returns. An optional toggle box on the left flips Active on
 * release.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Math = System.Math;

namespace Grasshopper2.UI.Toolbar;

public sealed class TextField : BarItem
{
    /// <summary>
    /// The minimum width is 96 and there is no upper limit.
    /// </summary>
    public TextField(IIcon icon, Nomen nomen, string initial) : base(icon, nomen)
    {
        Text = new Prose.TextWithCaret(initial);
        SetSizeLimits(96, int.MaxValue);
    }

    public bool Optional { get; private set; }
    private string? _optionalTitle;
    private string? _optionalMessage;

    /// <summary>
    /// Turns on the toggle box at the left edge. Layout only reserves it while Optional is set, and
    /// the two strings are shown as the tooltip over it.
    /// </summary>
    public void MakeOptional(string tooltipTitle, string tooltipMessage)
    {
        Optional = true;
        _optionalTitle = tooltipTitle;
        _optionalMessage = tooltipMessage;
    }

    private bool _active = true;
    public bool Active
    {
        get => _active;
        set
        {
            // Setting the same value again raises no event.
            if (value != _active)
            {
                _active = value;
                ActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
    public event EventHandler<EventArgs>? ActiveChanged;
    public string? Placeholder { get; set; }
    public string? Suffix { get; set; }
    public string? Prefix { get; set; }

    private MessageLevel _squiggleLevel = MessageLevel.None;
    private string? _squiggleCaption;
    private string? _squiggleMessage;

    /// <summary>
    /// Stores the state that DrawSquiggle and ShowTooltipAt read. Nothing redraws here, so the
    /// underline shows on the next paint.
    /// </summary>
    public void SetSquiggle(MessageLevel level, string? caption, string? message)
    {
        _squiggleLevel = level;
        _squiggleCaption = caption;
        _squiggleMessage = message;
    }

    public void ClearSquiggle() => (_squiggleLevel, _squiggleCaption, _squiggleMessage) = (MessageLevel.None, null, null);

    private Prose.TextWithCaret? _text;
    public Prose.TextWithCaret? Text
    {
        get => _text;
        // Both events and the redraw fire only on an ordinal change of the string. A caret-only or
        // selection-only change raises nothing and does not invalidate the bar, so callers that
        // move the caret invalidate the bar themselves.
        private set
        {
            var old = _text;
            var @new = value;
            _text = value;
            if (!string.Equals(old?.Text, @new?.Text, StringComparison.Ordinal))
            {
                OnTextChanged();
                Bar?.Invalidate();
            }
        }
    }

    /// <summary>
    /// Replaces the text with the given string.
    /// </summary>
    public void SetText(string text)
    {
        // The caret goes after the last code unit with a block of minus that length. By the block
        // arithmetic PressText uses (far end = Caret + Block), the block reaches back to 0, so the
        // new text starts fully selected.
        text = text ?? string.Empty;
        Text = new Prose.TextWithCaret(text, text.Length, -text.Length);
    }

    public event EventHandler<string?>? TextChanged;
    private void OnTextChanged() => TextChanged?.Invoke(this, Text?.Text);
    public Action? EnterPressed { get; set; }
    public Action? EscapePressed { get; set; }

    /// <summary>
    /// Consulted by KeyDown when a key would move the caret out of the text. Returning true marks
    /// the key event handled.
    /// </summary>
    internal Func<Prose.CaretDeparture, bool>? CaretDeparting { get; set; }

    /// <summary>
    /// Deselection drops hover and focus. Selection selects all the text and gives focus without
    /// hover.
    /// </summary>
    internal override void KeySelect(bool selected)
    {
        if (!selected)
        {
            SetHoverFocus(false, false);
            return;
        }
        Text = Text!.SelectAll(false);
        SetHoverFocus(false, true);
    }

    public Func<string, bool>? Validator { get; set; }
    /// <summary>
    /// Blank or whitespace-only text is never invalid, because the validator runs only on non-blank
    /// text. An invalid value only turns the glyphs red in DrawText.
    /// </summary>
    private bool Invalid =>
        Validator is not null
        && !string.IsNullOrWhiteSpace(Text?.Text)
        && !Validator(Text!.Text!);

    /// <summary>
    /// True while the command modifier is held; a press with it down grabs the yanker under the mouse.
    /// </summary>
    private static bool ScrubModifierDown => Keyboard.Modifiers.HasCommand();

    private bool _yanking;

    /// <summary>
    /// Refreshes the yanker under the mouse (if any), and the bounds of the graphemes it spans.
    /// Returns true if the yanker under the mouse changed.
    /// </summary>
    private bool UpdateYanker(PointF point)
    {
        // Returning false here also leaves _yanker untouched, so the grip cannot jump to another
        // number mid-drag.
        if (_yanking)
        {
            // The grip is locked in place while yanking.
            return false;
        }
        var old = _yanker;
        // An empty _ranges means nothing was typeset, so there is nothing to hit.
        if (_ranges.IsNullOrEmpty() || !TextBounds.Contains(point))
        {
            _yanker = null;
        }
        else
        {
            var grapheme = GraphemeOver(point.X);
            if (grapheme < 0)
            {
                _yanker = null;
            }
            else
            {
                var value = Text?.Text;
                // Yanker.Find takes a code-unit index, so the grapheme index is converted first.
                // For multi-unit graphemes the two indices differ.
                _yanker = string.IsNullOrEmpty(value) ? null : Yanker.Find(value!, value!.GraphemeToCodeUnit(grapheme));
                if (_yanker is not null)
                {
                    // _yankerHint is not cleared when _yanker becomes null; DrawNormal draws it
                    // only while _yanker is set.
                    _yankerHint = InfixBounds(_yanker);
                }
            }
        }
        // The caller invalidates the bar only when this reports a change, so plain hovering over
        // the same yanker does not repaint.
        return !Yanker.StaticEquals(old, _yanker);
    }

    /// <summary>First grapheme whose displayed range covers the given screen <c>x</c>, or -1 if none.</summary>
    private int GraphemeOver(float x)
    {
        // Ranges are half-open, [Left, Right). A point in a gap or beyond the ends yields -1.
        for (var i = 0; i < _ranges.Length; i++)
        {
            if (x >= _ranges[i].Left && x < _ranges[i].Right)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The extent of the yanker's infix, mapped back through <see cref="_ranges"/>.
    /// </summary>
    private RectangleF InfixBounds(Yanker yanker)
    {
        // Example: prefix of 3 graphemes, infix of 2, 10 ranges gives start 3 and end max(4, 5) =
        // 5. The hint spans ranges[3].Left to ranges[4].Right. An empty infix is still given one
        // grapheme of width.
        var start = yanker.Prefix.GraphemeCount();
        var end = Math.Max(start + 1, start + Math.Max(1, yanker.Infix.GraphemeCount()));
        // Clamping keeps both indices inside _ranges when the yanker's parts count more graphemes
        // than were typeset. end ends at least one past start, so end - 1 is always valid.
        start = Math.Max(0, Math.Min(start, _ranges.Length - 1));
        end = Math.Max(start + 1, Math.Min(end, _ranges.Length));
        // The hint is inset 2 px from the top and bottom of the whole item, not of the text area.
        return RectangleF.FromSides(_ranges[start].Left, Bounds.Top + 2, _ranges[end - 1].Right, Bounds.Bottom - 2);
    }

    /// <summary>
    /// A subtle "yankable" cue: a horizontal bracket spanning the yanker's infix.
    /// </summary>
    private void DrawYankHint(Graphics graphics)
    {
        var bounds = _yankerHint;
        if (bounds.IsEmpty)
        {
            return;
        }
        using var pen = new Pen(SystemColors.ControlText.WithA(0.7f), 1f);
        // A bracket drawn 1 px outside each side of the infix, with 2 px legs turning down at both
        // ends.
        graphics.DrawLines(pen, new[]
        {
            new PointF(bounds.Left - 1, bounds.Top + 2),
            new PointF(bounds.Left - 1, bounds.Top),
            new PointF(bounds.Right + 1, bounds.Top),
            new PointF(bounds.Right + 1, bounds.Top + 2),
        });
    }

    /// <summary>
    /// Active* states track the toggle box (and the icon on hover), Text* states track the text
    /// area. The only state that changes behaviour is TextMove, which makes drags extend the
    /// selection.
    /// </summary>
    private enum MouseMode
    {
        None,
        ActiveDown, ActiveMove, ActiveHover,
        TextDown, TextMove, TextHover,
    }
    private MouseMode _mode;

    private Yanker? _yanker;
    private RectangleF _yankerHint;

    /// <summary>
    /// These fields carry the click-burst count between presses for CountPress. _pressArgs
    /// remembers the last event object so a repeated delivery is not counted twice.
    /// </summary>
    private DateTime _pressTime = DateTime.MinValue;
    private int _presses;
    private PointF _pressPoint;
    private const float PressBurstDistance = 5f;
    private MouseEventArgs? _pressArgs;

    private static readonly TimeSpan PressBurstGap = TimeSpan.FromMilliseconds(500);

    public override Response MouseDown(MouseEventArgs e)
    {
        if (e.Buttons != MouseButtons.Primary)
        {
            return Response.Ignored;
        }
        // A press outside the item releases capture and drops focus, ending editing.
        if (!Bounds.Contains(e.Location))
        {
            _mode = MouseMode.None;
            SetHoverFocus(false, false);
            return Response.Release;
        }
        // A yank takes priority over every other press handling. When no yanker is under the
        // pointer, the press falls through to the normal toggle or text logic.
        if (IsEnabled() && ScrubModifierDown)
        {
            UpdateYanker(e.Location);
            if (_yanker is not null)
            {
                _yanker.Begin(e.Location);
                _yanking = true;
                _mode = MouseMode.None;
                // Give the field the same focus a plain click gets.
                SetHoverFocus(true, true);
                Bar?.Invalidate();
                return Response.Capture;
            }
        }
        // The toggle box only records the press here; Active is flipped in MouseUp.
        if (Optional && ActiveBounds.Contains(e.Location))
        {
            _mode = MouseMode.ActiveDown;
        }
        else if (IsEnabled() && TextBounds.Contains(e.Location))
        {
            _mode = MouseMode.TextDown;
            Text = PressText(e);
            Bar?.Invalidate();
        }
        // Every press inside the bounds, including one on the icon, focuses the field and captures
        // the mouse.
        SetHoverFocus(true, true);
        return Response.Capture;
    }

    public override Response MouseMove(MouseEventArgs e)
    {
        if (_yanking)
        {
            // The yanker computes the whole new value from the current pointer. The text is
            // rebuilt with a default caret, so only the string is kept.
            var value = _yanker!.Continue(e.Location);
            if (!string.Equals(value, Text?.Text, StringComparison.Ordinal))
            {
                e.Handled = true;
                Text = new Prose.TextWithCaret(value);
            }
            return Response.Capture;
        }
        // Without buttons this is hover tracking: it updates the mode and refreshes the yank hint.
        if (e.Buttons == MouseButtons.None)
        {
            if (IconBounds.Contains(e.Location))
            {
                _mode = MouseMode.ActiveHover;
            }
            else if (TextBounds.Contains(e.Location))
            {
                _mode = MouseMode.TextHover;
            }
            if (UpdateYanker(e.Location))
            {
                Bar?.Invalidate();
            }
        }
        else if (e.Buttons == MouseButtons.Primary)
        {
            // The first drag event after a press turns a Down state into a Move state. Other
            // states stay as they are.
            _mode = _mode switch
            {
                MouseMode.ActiveDown => MouseMode.ActiveMove,
                MouseMode.TextDown => MouseMode.TextMove,
                _ => _mode,
            };

            if (_mode == MouseMode.TextMove)
            {
                e.Handled = true;
                // The anchor stays at the current caret and the block follows the pointer.
                // Example: caret 2, pointer at slot 6 gives a block of 4.
                var caret = Index(e.Location);
                Text = Text!.WithBlock(caret - Text.Caret);
            }
            Bar?.Invalidate();
        }
        return Response.Handled;
    }

    public override Response MouseUp(MouseEventArgs e)
    {
        // Ending a yank skips the toggle and text logic. The text already holds the last yanked
        // value.
        if (_yanking)
        {
            _yanking = false;
            // Restore hover only where the cursor actually is.
            SetHoverFocus(Bounds.Contains(e.Location), false);
            UpdateYanker(e.Location);
            Bar?.Invalidate();
            return Response.Release;
        }
        if (e.Buttons == MouseButtons.Primary)
        {
            // The toggle flips whenever a primary release lands inside the toggle box while
            // Optional is set.
            if (Optional && ActiveBounds.Contains(e.Location))
            {
                Active = !Active;
                _mode = MouseMode.ActiveHover;
            }
            else if (TextBounds.Contains(e.Location))
            {
                _mode = MouseMode.TextHover;
            }
            else
            {
                _mode = MouseMode.None;
            }
        }
        Bar?.Invalidate();
        return Response.Handled;
    }

    /// <summary>
    /// Routing double clicks through MouseDown lets CountPress see them as the second press of a
    /// burst.
    /// </summary>
    public override Response MouseDoubleClick(MouseEventArgs e)
    {
        // A second press counts as another selection press.
        return MouseDown(e);
    }

    /// <summary>
    /// Computes the text-selection result of a (single) press: a click places the caret, shift-click
    /// extends the selection, a second press within a few hundred milliseconds selects the word, and
    /// further presses within that window select all. Shift-click resets the press count.
    /// </summary>
    private Prose.TextWithCaret? PressText(MouseEventArgs e)
    {
        // The press is counted before the shift check, so a shift-click still updates the burst
        // time and point.
        var caret = Index(e.Location);
        var press = CountPress(e);
        if (e.Modifiers.HasShift())
        {
            // Resetting to 0 makes the next quick press count as 1, a plain caret placement.
            _presses = default;
            // This keeps the selection's far end (Caret + Block) and moves the caret to the click.
            // Example: caret 2, block 3, click at slot 8 gives caret 8 and block -3, spanning 5 to
            // 8.
            var sel = Text!.Caret + Text.Block;
            return Text.WithCaret(caret).WithBlock(sel - caret);
        }
        return press switch
        {
            1 => Text!.WithCaret(caret).WithBlock(0),
            2 => Text!.SelectWordAt(GraphemeIndex(e.Location)),
            _ => Text!.SelectAll(false)
        };
    }

    /// <summary>
    /// Counts the events in a quick press: presses within <see cref="PressBurstGap"/> of each other and within
    /// <see cref="PressBurstDistance"/> of the previous press.
    /// </summary>
    private int CountPress(MouseEventArgs e)
    {
        // The same press may be handled more than once.
        if (ReferenceEquals(e, _pressArgs))
        {
            return _presses;
        }
        _pressArgs = e;
        var now = DateTime.UtcNow;
        // The gap is measured from the previous press, not the first. Example: presses at 0, 300
        // and 700 ms within 5 px count 1, 2, 3. A press 600 ms after the last one, or more than 5
        // px away, restarts at 1.
        _presses = now - _pressTime <= PressBurstGap && _pressPoint.DistanceTo(e.Location) <= PressBurstDistance
            ? _presses + 1 : 1;
        _pressTime = now;
        _pressPoint = e.Location;
        return _presses;
    }

    public override Response MouseLeave(MouseEventArgs e)
    {
        // Drop the yanker under the mouse unless a yank is in progress.
        if (!_yanking && _yanker is not null)
        {
            _yanker = null;
            Bar?.Invalidate();
        }
        // Leaving clears hover but keeps the current focus, so typing still reaches the field.
        SetHoverFocus(false, Focus);
        return Response.Handled;
    }

    public override Response KeyDown(KeyEventArgs e)
    {
        // Keys reach the text only while the field is enabled and focused.
        if (IsEnabled() && Focus)
        {
            switch (e.Key)
            {
                case Keys.Enter:
                    EnterPressed?.Invoke();
                    Bar?.Invalidate();
                    e.Handled = true;
                    return Response.Handled;
                case Keys.Escape:
                    EscapePressed?.Invoke();
                    Bar?.Invalidate();
                    e.Handled = true;
                    return Response.Handled;
            }
            // The text model interprets all other keys. For these, the result stays Ignored and
            // e.Handled marks consumption only when CaretDeparting accepts a departure.
            Text = Text!.HandleKeyDown(e, out var departure);
            if (departure != Prose.CaretDeparture.None && CaretDeparting?.Invoke(departure) == true)
            {
                e.Handled = true;
            }
            Bar?.Invalidate();
        }
        return Response.Ignored;
    }

    public override Response TextInput(TextInputEventArgs e)
    {
        if (!IsEnabled())
        {
            return Response.Handled;
        }
        // Empty input is reported handled without changing the text.
        if (e.Text is not { Length: > 0 } text)
        {
            return Response.Handled;
        }
        // Cancelling the event means the typed text enters the field only through Insert here.
        e.Cancel = true;
        Text = Text!.Insert(text, true, false);
        Bar!.Invalidate();
        return Response.Handled;
    }

    public override bool ShowTooltipAt(PointF location)
    {
        // Tooltip precedence: the toggle box first, then a squiggle message, then the bar's
        // details.
        if (ActiveBounds.Contains(location))
        {
            Frame.Show(null, _optionalTitle, _optionalMessage);
            return true;
        }
        if (IconBounds.Contains(location) || TextBounds.Contains(location))
        {
            if (_squiggleLevel != MessageLevel.None)
            {
                Frame.Show(StandardIcons.Message(_squiggleLevel, MessagingSkin.Default),
                    _squiggleCaption, _squiggleMessage,
                    _squiggleLevel == MessageLevel.Warning, _squiggleLevel == MessageLevel.Error);
                return true;
            }
            // Inside the icon or text the tooltip request is claimed (true), even when the bar
            // supplies no details and nothing is shown.
            var details = Bar?.OnTooltipDetails(this);
            if (details is not null)
            {
                if (!details.Strings.IsNullOrEmpty())
                {
                    Frame.Show(Icon, Nomen.Name, Nomen.Info, details.Strings);
                }
                else if (details.Painter is not null)
                {
                    Frame.Show(Icon, Nomen.Name, Nomen.Info, details.Painter, details.PainterSize);
                }
                else
                {
                    Frame.Show(Icon, Nomen.Name, Nomen.Info);
                }
            }
            return true;
        }
        return false;
    }

    private Rectangle ActiveBounds { get; set; }
    private Rectangle IconBounds { get; set; }
    private Rectangle TextBounds { get; set; }
    private Rectangle PrefixBounds { get; set; }
    /// <summary>
    /// Screen rectangles for each typeset grapheme, rebuilt by TypesetText on every paint, with
    /// _graphemes as the matching strings. Both are empty when the text is empty.
    /// </summary>
    private RectangleF[] _ranges = Array.Empty<RectangleF>();
    private string[] _graphemes = Array.Empty<string>();

    /// <summary>
    /// Screen x position of the caret slot in front of the index-th grapheme.
    /// </summary>
    private int RangeX(int index)
    {
        // Index 0 or below maps to the first left edge, and any index past the end to the last
        // right edge. Example: with 3 graphemes, index 3 gives ranges[2].Right.
        if (_ranges.IsNullOrEmpty())
        {
            return 0;
        }
        if (index <= 0)
        {
            return (int)Math.Round(_ranges[0].Left);
        }
        if (index < _ranges.Length)
        {
            return (int)Math.Round(_ranges[index].Left);
        }
        return (int)Math.Round(_ranges.Last().Right);
    }

    /// <summary>
    /// Caret position nearest to the press.
    /// </summary>
    private int Index(PointF point) => Index(point.X);

    /// <summary>
    /// Index of the grapheme underneath the press.
    /// </summary>
    private int GraphemeIndex(PointF point)
    {
        if (_ranges.IsNullOrEmpty())
        {
            return 0;
        }
        // Unlike GraphemeOver, this never fails on non-empty text: points left of the text give 0
        // and points right of it give the last grapheme.
        for (var i = 0; i < _ranges.Length; i++)
        {
            if (point.X < _ranges[i].Right)
            {
                return i;
            }
        }
        return _ranges.Length - 1;
    }

    private int Index(float x)
    {
        // Returns -1 when nothing is typeset.
        if (_ranges.IsNullOrEmpty())
        {
            return -1;
        }

        var best = float.MaxValue;
        var ret = -1;

        for (var i = 0; i < _ranges.Length; i++)
        {
            var current = _ranges[i].MiddleX;
            var distance = Math.Abs(current - x);

            // The grapheme whose middle is nearest wins; a tie keeps the earlier one. The slot is
            // before it when x is left of its middle and after it otherwise. Example: middles at
            // 5, 15, 25 and x = 17 pick grapheme 1 and return slot 2.
            if (distance < best)
            {
                best = distance;
                if (x < _ranges[i].MiddleX)
                {
                    ret = i;
                }
                else
                {
                    ret = i + 1;
                }
            }
        }

        return ret;
    }

    public override bool AdjacentOnLeftSide => true;
    public override bool AdjacentOnRightSide => true;

    protected override void Layout()
    {
        // The toggle box is a square of the item's height on the left, or zero width when not
        // optional.
        if (Optional)
        {
            ActiveBounds = new Rectangle(Bounds.Left, Bounds.Top, Bounds.Height, Bounds.Height);
        }
        else
        {
            ActiveBounds = new Rectangle(Bounds.Left, Bounds.Top, 0, Bounds.Height);
        }
        if (Icon is null)
        {
            IconBounds = new Rectangle(Bounds.Right, Bounds.Top, 0, Bounds.Height);
        }
        else
        {
            IconBounds = new Rectangle(Bounds.Right - Bounds.Height, Bounds.Top, Bounds.Height, Bounds.Height);
        }
        // The text area lies between the toggle box and the icon square.
        TextBounds = Rectangle.FromSides(ActiveBounds.Right, Bounds.Top, IconBounds.Left, Bounds.Bottom);

        // Example: a 200 × 24 optional item with an icon has text from 24 to 176 (152 wide). A 30
        // px prefix fits because 152 > 42, giving a prefix from 26 to 56 and text from 56 to 176.
        // Without room, the prefix gets zero width and DrawPrefix skips it.
        var prefixWidth = (int)Math.Ceiling(PrefixWidth());
        if (prefixWidth > 0 && TextBounds.Width > prefixWidth + 12)
        {
            PrefixBounds = new Rectangle(TextBounds.Left + 2, TextBounds.Top, prefixWidth, TextBounds.Height);
            TextBounds = Rectangle.FromSides(PrefixBounds.Right, TextBounds.Top, TextBounds.Right, TextBounds.Bottom);
        }
        else
        {
            PrefixBounds = new Rectangle(TextBounds.Left, TextBounds.Top, 0, TextBounds.Height);
        }
    }

    private GraphicsPath? CreateOutline() => Bounds.ToRoundedRectangle(Bar!.Style.Radius);
    private GraphicsPath? CreateActivePath()
    {
        var radius = Bar!.Style.Radius;
        // The box is drawn only when it is wider than the corner radius; otherwise null is
        // returned and the draw methods skip it.
        if (Optional && ActiveBounds.Width > radius)
        {
            return ActiveBounds.ToRoundedRectangle(new CornerRadii(radius, radius, 0, 0));
        }
        return null;
    }

    protected override void DrawNormal(Grasshopper2.Eto.Drawing.Context context)
    {
        // Layout runs on every paint, so all bounds follow the current Bounds.
        Layout();
        var back = Focus || Hover ? SystemColors.ControlBackground : OsColours.WindowBackground;
        var fore = SystemColors.ControlText;
        // A toggled-off field uses the plain window background even when hovered or focused.
        if (!Active)
        {
            back = OsColours.WindowBackground;
        }
        using var outline = CreateOutline();
        using var activePath = CreateActivePath();
        context.Graphics.FillPath(back, outline);
        DrawIcon(context, Icon, IconBounds, back);
        if (Optional && activePath is not null)
        {
            context.Graphics.FillPath(fore, activePath);
            using var pen = new Pen(back, 3)
            {
                LineCap = PenLineCap.Butt,
                LineJoin = PenLineJoin.Miter,
            };
            var checkPoint = ActiveBounds.Center;
            // A tick for active, a cross for inactive, stroked in the background colour over the
            // filled box.
            if (Active)
            {
                // Offset the tick mark slightly.
                checkPoint = checkPoint.Move(-1, +2);
                context.Graphics.DrawLines(pen, new PointF[]
                {
                    checkPoint.Move(-4, -4),
                    checkPoint,
                    checkPoint.Move(+6, -6),
                });
            }
            else
            {
                context.Graphics.DrawLine(pen, checkPoint.Move(-4, -4), checkPoint.Move(+4, +4));
                context.Graphics.DrawLine(pen, checkPoint.Move(-4, +4), checkPoint.Move(+4, -4));
            }
        }
        // TypesetText must run before the block, caret, text and squiggle, because they all read
        // _ranges. Painting the selection block before the text keeps glyphs on top, and drawing
        // the outline last keeps it above everything.
        TypesetText(TextBounds);
        DrawPrefix(context.Graphics, back);
        DrawBlock(context.Graphics, TextBounds);
        DrawCaret(context.Graphics, TextBounds);
        DrawText(context.Graphics, TextBounds, back);
        DrawSquiggle(context.Graphics, TextBounds);
        if (_yanker is not null)
        {
            DrawYankHint(context.Graphics);
        }
        context.Graphics.DrawPath(fore, outline);
    }

    protected override void DrawFocus(Grasshopper2.Eto.Drawing.Context context)
    {
        DrawNormal(context);
    }

    protected override void DrawHover(Grasshopper2.Eto.Drawing.Context context)
    {
        DrawNormal(context);
    }

    /// <summary>
    /// The disabled look has no caret, selection, squiggle or yank hint, but still typesets so hit
    /// tests keep valid ranges.
    /// </summary>
    protected override void DrawDisabled(Grasshopper2.Eto.Drawing.Context context)
    {
        Layout();
        var back = OsColours.WindowBackground;
        var fore = back.MoveTo(SystemColors.ControlText, 0.5f);
        using var outline = CreateOutline();
        using var activePath = CreateActivePath();
        if (Active)
        {
            context.Graphics.FillPath(back, outline);
        }
        else
        {
            // Toggled off: a hatched background.
            var motif = new Motif(MotifFlavour.Lines, 0.5f, back.Darken(0.1f), back.Lighten(0.1f));
            context.Graphics.FillMotif(outline, motif);
        }
        DrawIcon(context, Icon, IconBounds, back);
        if (Optional && activePath is not null)
        {
            context.Graphics.FillPath(fore, activePath);
        }
        TypesetText(TextBounds);
        DrawPrefix(context.Graphics, back);
        DrawText(context.Graphics, TextBounds, back);
        context.Graphics.DrawPath(fore, outline);
    }

    /// <summary>
    /// TypesetText measures with this font, so toggling Active or enabling the item changes the
    /// glyph widths and the layout.
    /// </summary>
    private Font Font => IsEnabled() && Active
        ? OsFonts.Default()
        : OsFonts.Default().Italicize();

    private void TypesetText(RectangleF bounds)
    {
        var text = Text?.Text;
        if (string.IsNullOrEmpty(text))
        {
            _graphemes = Array.Empty<string>();
            _ranges = Array.Empty<RectangleF>();
            return;
        }

        // Each grapheme is measured on its own and the widths are summed, so kerning between
        // graphemes is not applied.
        _graphemes = text.ToStringArray();
        var ranges = new RectangleF[_graphemes.Length];
        var cursor = 0f;
        var height = 0f;
        for (var i = 0; i < _graphemes.Length; i++)
        {
            var size = Font.MeasureString(_graphemes[i]);
            ranges[i] = new RectangleF(new PointF(cursor, 0), size);
            cursor += size.Width;
            height = Math.Max(height, size.Height);
        }

        var end = cursor;
        // Text is centered when it fits, otherwise scrolled to keep the caret in view.
        var x = Math.Max(0, bounds.Width / 2f - (end + SuffixWidth()) / 2);
        var y = bounds.Height / 2f - height / 2f;
        // Text too wide is first shifted so the caret sits at the centre, then pulled back so no
        // gap shows at either end. Example: width 100, text 300, caret at 20: x = 30, min 30 > 0,
        // so x = 0. With the caret at 290: x = -240, max = 40 > 0, so x = -200 and the text ends
        // at the right edge.
        if (end > bounds.Width)
        {
            // A caret at or past the last grapheme uses the end of the text.
            var caret = Text!.Caret >= ranges.Length ? end : ranges[Text!.Caret].Left;
            x = bounds.Width / 2f - caret;
            var min = x;
            var max = bounds.Width - (end + x);
            if (min > 0)
            {
                x -= min;
            }
            else if (max > 0)
            {
                x += max;
            }
        }
        x += bounds.X;
        y += bounds.Y;
        for (var i = 0; i < ranges.Length; i++)
        {
            // Rectangles are built at the origin and then moved into screen space, which is the
            // space the mouse handlers use.
            ranges[i] = ranges[i].Move(x, y);
        }

        _ranges = ranges;
    }

    private void DrawCaret(Graphics graphics, Rectangle bounds)
    {
        // While yanking, the field shows the yanker's proposed value, so the caret is hidden.
        if (!Focus || _yanking)
        {
            return;
        }
        // With empty text the caret sits at the middle of the area, where the centred placeholder
        // shows.
        var x = bounds.MiddleX;
        if (!_ranges.IsNullOrEmpty())
        {
            x = RangeX(Text!.Caret);
        }
        var top = bounds.Top + 3;
        var bot = bounds.Bottom - 3;
        // An I-beam inset 3 px from top and bottom, with 2 px serifs on each side at both ends.
        graphics.DrawLine(OpenColor.Blue7, 1, new LineF((float)x, (float)(1 + top), (float)x, (float)(-1 + bot)));
        graphics.DrawLine(OpenColor.Blue7, 1, new LineF((float)x - 1, (float)top, (float)x - 2, (float)top));
        graphics.DrawLine(OpenColor.Blue7, 1, new LineF((float)x + 1, (float)top, (float)x + 2, (float)top));
        graphics.DrawLine(OpenColor.Blue7, 1, new LineF((float)x - 1, (float)bot, (float)x - 2, (float)bot));
        graphics.DrawLine(OpenColor.Blue7, 1, new LineF((float)x + 1, (float)bot, (float)x + 2, (float)bot));
    }

    private void DrawBlock(Graphics graphics, Rectangle bounds)
    {
        if (_ranges.IsNullOrEmpty())
        {
            return;
        }
        if (Text!.Block == 0)
        {
            return;
        }
        // Slot positions come from RangeX, so a selection running past the last grapheme ends at
        // its right edge.
        var x1 = RangeX(Text!.BlockStart);
        var x2 = RangeX(Text!.BlockEnd);
        var top = bounds.Top;
        var bottom = bounds.Bottom;
        if (x1 != x2)
        {
            // A focused selection is light blue; an unfocused one is the window background shaded
            // slightly towards the text colour.
            if (Focus)
            {
                graphics.FillRectangle(OpenColor.Blue1, RectangleF.FromSides(x1, top, x2, bottom));
            }
            else
            {
                var back = OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.1f);
                graphics.FillRectangle(back, RectangleF.FromSides(x1, top, x2, bottom));
            }
        }
    }

    private void DrawSquiggle(Graphics graphics, RectangleF bounds)
    {
        if (_squiggleLevel == MessageLevel.None)
        {
            return;
        }
        var points = _ranges;
        if (points.IsNullOrEmpty())
        {
            return;
        }
        // Errors are red, remarks cyan, and any other level yellow.
        var color = OpenColor.Yellow7;
        if (_squiggleLevel == MessageLevel.Error)
        {
            color = OpenColor.Red7;
        }
        else if (_squiggleLevel == MessageLevel.Remark)
        {
            color = OpenColor.Cyan5;
        }

        // The underline runs from the first to the last grapheme, trimmed to the visible area.
        var left = Math.Max(points[0].Left, bounds.Left);
        var right = Math.Min(points[points.Length - 1].Right, bounds.Right);
        if (right - left < 1)
        {
            return;
        }

        var y = Math.Min(points[0].Bottom, bounds.Bottom - 1);
        // Points are 2 px apart and alternate ±1.1 px around the baseline. Example: left 10, right
        // 20 gives ceil(5) + 1 = 6 points at x = 10, 12, …, 20. The last point is clamped to
        // right.
        var count = (int)Math.Ceiling((right - left) / 2f) + 1;
        var array = new PointF[count];
        for (var i = 0; i < count; i++)
        {
            array[i] = new(Math.Min(left + i * 2f, right), y + ((i % 2 == 0) ? +1.1f : -1.1f));
        }

        graphics.SetClip(bounds);
        using var pen = new Pen(color, 1.1f)
        {
            LineJoin = PenLineJoin.Round,
            LineCap = PenLineCap.Round,
        };
        graphics.DrawLines(pen, array);
        graphics.ResetClip();
    }

    private void DrawText(Graphics graphics, RectangleF bounds, Color back)
    {
        // Whitespace-only text counts as empty here, so the placeholder replaces it.
        if (string.IsNullOrWhiteSpace(Text?.Text) && !string.IsNullOrWhiteSpace(Placeholder))
        {
            using var brush = new SolidBrush(SystemColors.ControlText.WithA(0.3f));
            graphics.DrawTextInFrame(Font, brush, Placeholder!, bounds.AdjustSides(-1), TextAlignment.Center);
        }
        else
        {
            var index = Math.Min(_graphemes.Length, _ranges.Length);
            var fore = Invalid ? OpenColor.Red7 : SystemColors.ControlText;
            if (!Active || !Enabled)
            {
                fore = fore.MoveTo(back, 0.5f);
            }
            for (var i = 0; i < index; i++)
            {
                var bs = _ranges[i];
                // Glyphs wholly off the left are skipped. Because ranges run left to right, the
                // first glyph past the right edge ends the loop.
                if (bs.Right < bounds.Left)
                {
                    continue;
                }
                if (bs.Left > bounds.Right)
                {
                    break;
                }
                var clipped = bs.Left < bounds.Left || bs.Right > bounds.Right;
                if (clipped)
                {
                    graphics.SetClip(bounds);
                }
                // Glyphs fade towards the edges: the distance from the glyph's middle to the
                // nearer edge is mapped from 0–20 to 0.1–1 and clipped. Example: 5 px from an edge
                // gives 0.325. Glyphs within 3 of the caret index are fully opaque.
                var hack = Math.Min(Math.Abs(bs.MiddleX - bounds.Left), Math.Abs(bs.MiddleX - bounds.Right));
                hack = hack.Map(0, 20, 0.1f, 1).Clip(0, 1);
                if (Math.Abs(i - Text!.Caret) < 4)
                {
                    hack = 1;
                }
                using var brush = new SolidBrush(fore.WithA(hack));
                graphics.DrawText(Font, brush, bs.Location, _graphemes[i]);
                if (clipped)
                {
                    graphics.ResetClip();
                }
            }
            // The suffix follows the last glyph at half the text's alpha, in the same colour.
            DrawSuffix(graphics, bounds, fore);
        }
    }

    private float SuffixWidth() => string.IsNullOrWhiteSpace(Suffix) ? 0 : Font.MeasureString(Suffix!).Width;
    /// <summary>
    /// The 4 px added here keeps a gap between the prefix and the text. Layout reserves this width.
    /// </summary>
    private float PrefixWidth() => string.IsNullOrWhiteSpace(Prefix) ? 0 : Font.MeasureString(Prefix!).Width + 4;

    private void DrawPrefix(Graphics graphics, Color back)
    {
        if (string.IsNullOrWhiteSpace(Prefix))
        {
            return;
        }
        // Layout gives the prefix zero width when the text area is too narrow, and then it is not
        // drawn.
        if (PrefixBounds.Width < 1)
        {
            return;
        }

        var fore = SystemColors.ControlText;
        if (!Active || !Enabled)
        {
            fore = fore.MoveTo(back, 0.5f);
        }

        var size = Font.MeasureString(Prefix!);
        var point = new PointF(PrefixBounds.Left, PrefixBounds.MiddleY - 0.5f * size.Height);
        graphics.SetClip(PrefixBounds);
        using var brush = new SolidBrush(fore.WithA(0.5f));
        graphics.DrawText(Font, brush, point, Prefix!);
        graphics.ResetClip();
    }

    private void DrawSuffix(Graphics graphics, RectangleF bounds, Color fore)
    {
        if (string.IsNullOrWhiteSpace(Suffix))
        {
            return;
        }

        // With no typeset text, there is no last glyph to attach the suffix to, so it is not
        // drawn.
        if (_ranges.IsNullOrEmpty())
        {
            return;
        }

        var size = Font.MeasureString(Suffix!);
        var point = new PointF(_ranges[_ranges.Length - 1].Right, bounds.MiddleY - 0.5f * size.Height);
        graphics.SetClip(bounds);
        using var brush = new SolidBrush(fore.WithA(0.5f));
        graphics.DrawText(Font, brush, point, Suffix!);
        graphics.ResetClip();
    }
}
