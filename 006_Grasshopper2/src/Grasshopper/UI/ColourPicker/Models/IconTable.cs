/*
 * Provides a colour model that offers a fixed grid of named special colours instead of a
 * continuous range. SetColour resolves an incoming colour to a SpecialColour in three ways in
 * turn: the integer in channel 3, a parse of the Eto colour, and then a near RGB match. The nested
 * ContextualGridLayout is created on the first Draw. It places one box per special colour, keeps
 * the selected index and an animated lift for each button, and returns the pressed index from
 * mouse down. That index travels as motion data into mouse move and mouse up. After a release the
 * outer class reads the layout's selection back into Special and Colour. The three numeric
 * channels are inert.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Grasshopper.Types.Colour;

namespace Grasshopper.UI.ColourPicker.Models
{
    public sealed class IconTable : IColourSpace
    {
        private static readonly Nomen _nomen = (Nomen)
            "Colour.Models.Icon Context//Contextual and thematic icon colours." + Environment.NewLine +
            Environment.NewLine +
            "This colour table provides access to the special, context-aware colours used in " +
            "Grasshopper icon display. Unlike the other colour spaces, it does not expose a " +
            "colour continuum from which colours may be picked manually. Rather, each pre-defined " +
            "special colour is available via a specific toggle button.";

        private static readonly IIcon _icon = StandardIcons.ColourModelIcon();

        /// <summary>
        /// This stays null until the first Draw. Before then, mouse down returns null, mouse move
        /// does nothing, and SetColour only records Special.
        /// </summary>
        private ContextualGridLayout _layout;

        public IconTable(Colour colour) { SetColour(colour); }

        #region IColourSpace

        Nomen IColourSpace.Nomen => _nomen;
        public IIcon Icon => _icon;
        NamedPalette IColourSpace.Filter { get; set; }
        /// <summary>
        /// The format text is the display name of the resolved special colour, or of None when
        /// nothing matched.
        /// </summary>
        String IColourSpace.Format => Special.UiName();

        public void SetColour(Colour colour)
        {
            // A null colour throws before Special or Colour is touched.
            Colour = colour ?? throw new ArgumentNullException(nameof(colour));
            Special = SpecialColour.None;
            // Channel 3 is truncated to an integer. If it equals a defined SpecialColour value,
            // that value is used directly.
            Int32 c3 = (Int32)colour[3];
            if (Enum.IsDefined(typeof(SpecialColour), c3)) Special = (SpecialColour)c3;
            // This runs only when channel 3 did not name a special colour.
            if (Special == SpecialColour.None) Special = colour.ToEto().TryParseSpecialColour();
            if (Special == SpecialColour.None)
            {
                Color colourColour = Colour.ToEto();
                // This is a last resort. The first special colour, in enum order, whose UI colour
                // lies within 0.005 RGB distance of the input wins.
                foreach (SpecialColour colour0 in Enum.GetValues(typeof(SpecialColour)))
                {
                    if (colour0 == SpecialColour.None) continue;
                    Color colour1 = colour0.UiColour();
                    if (Maths.Distance(Maths.ColourMetric.RgbStandard, colour1, colourColour) < 0.005)
                    {
                        Special = colour0;
                        break;
                    }
                }
            }
            // A match replaces Colour with the canonical special colour, so a near RGB match snaps
            // to the exact special colour.
            if (Special != SpecialColour.None) Colour = Colour.FromSpecial(Special);
            // Keeps an existing grid in step when the colour is set from outside.
            if (_layout != null) _layout.Selected = Special;
        }
        public SpecialColour Special { get; private set; }
        public Colour Colour { get; private set; }

        Object IColourSpace.RespondToMouseDown(PointF mouse, MouseButtons buttons)
        {
            // The returned object is the boxed index of the pressed button, or null. The caller
            // passes it back as motionData to the move and up handlers.
            return _layout is null ? null : _layout.RespondToMouseDown(mouse);
        }
        void IColourSpace.RespondToMouseMove(Object motionData, PointF mouse, MouseButtons buttons, Keys keys)
        {
            _layout?.RespondToMouseMove(motionData, mouse);
        }
        void IColourSpace.RespondToMouseUp(Object motionData, PointF mouse, MouseButtons buttons, Keys keys)
        {
            _layout?.RespondToMouseUp(motionData, mouse);
            // The layout only changes its selection when the release lands inside the pressed box.
            // Otherwise the previous selection is read back. Colour is replaced only when the
            // selection is not None.
            Special = _layout.Selected;
            if (Special != SpecialColour.None) Colour = Colour.FromSpecial(Special);
        }

        void IColourSpace.GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
        {
            // Every channel has an empty 0..0 range, because this model has no continuous axes.
            // SetChannels ignores input for the same reason.
            channel1 = new UiNumber(0, 0M, 0M, 0M);
            channel2 = new UiNumber(0, 0M, 0M, 0M);
            channel3 = new UiNumber(0, 0M, 0M, 0M);
        }
        void IColourSpace.SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            // Nop
        }

        #endregion IColourSpace

        #region Logic backend

        public void Draw(Context context, RectangleF bounds, ColourModelVisuals visuals)
        {
            bounds = bounds.AdjustSides(-5f, 0f);
            // The first draw builds the grid and pushes the current Special into it. Later draws
            // only relayout, and LayoutBoxes returns at once when the frame is unchanged.
            if (_layout is null)
            {
                _layout = new ContextualGridLayout(bounds);
                _layout.Selected = Special;
            }
            else _layout.LayoutBoxes(bounds);
            DrawContextualPalette(context);
        }

        private void DrawContextualPalette(Context context)
        {
            if (_layout is null) return;

            SpecialColour[] these = _layout.Colours;
            // Each bracket label spans the union of a pair of boxes, and the labels are drawn
            // before the slabs.
            DrawContextualLabel(context, "Background", SpecialColour.Background, SpecialColour.BackgroundStark);
            DrawContextualLabel(context, "Foreground", SpecialColour.Foreground, SpecialColour.ForegroundStark);
            DrawContextualLabel(context, "Messaging", SpecialColour.Hint, SpecialColour.Error);
            DrawContextualLabel(context, "Shading", SpecialColour.Shine, SpecialColour.Bland);
            for (Int32 i = 0; i < these.Length; i += 1)
            {
                // The slab's height comes from the button's animated lift, so pressed, on and off
                // buttons are drawn at different heights.
                SlabF shape = _layout.Slab(context, these[i]);
                Shade shade = new Shade(these[i].UiColour());
                shade = shade.WithEdge(Colors.Black);
                context.Graphics.DrawShape(shape, shade);
                _layout.ButtonContent(these[i], out String label, out IIcon icon);
                // Text buttons get their label centred on the top face of the slab. The shade and
                // edge colour buttons get the dot or ring icon from ButtonContent instead.
                if (label != null) context.Graphics.DrawCenteredText(shape.Apex.Center,
                    StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), shade.Text, label);
                if (icon != null)
                {
                    IconContext iContext = new IconContext(context, shape.Apex, shade.Apex);
                    icon.Draw(iContext);
                }
            }
        }
        private void DrawContextualLabel(Context context, String text, SpecialColour c0, SpecialColour c1)
        {
            RectangleF middle = RectangleF.Union(_layout.Box(c0), _layout.Box(c1));
            // The bracket is inset 10 units from each end and sits 2 units below the pair's bottom
            // edge.
            PointF left = middle.BottomLeft.Move(10f, 2f);
            PointF right = middle.BottomRight.Move(-10f, 2f);
            Color colour = Colors.Black.WithA(0.5f);
            context.Graphics.DrawBracketLabel(SystemFonts.Label(8f), colour, left, right, text);
        }

        private class ContextualGridLayout
        {
            public ContextualGridLayout(RectangleF frame)
            {
                // Grid buttons follow enum declaration order, with None, Selected and Unselected
                // removed. Colours[i] owns _boxes[i] and _states[i]. LayoutBoxes writes indexes 0
                // to 34, so the filtered list must hold at least 35 entries, and any entries
                // beyond that keep an empty rectangle.
                String[] names = Enum.GetNames(typeof(SpecialColour));
                names = names.RemoveAll($"{SpecialColour.None}");
                names = names.RemoveAll($"{SpecialColour.Selected}");
                names = names.RemoveAll($"{SpecialColour.Unselected}");
                this.Colours = names.Convert((String name) => (SpecialColour)Enum.Parse(typeof(SpecialColour), name));

                this._boxes = new RectangleF[Colours.Length];
                this._states = new Animated<Single>[Colours.Length];
                LayoutBoxes(frame);
                // Every button starts in the off state. Selection is applied afterwards through
                // the Selected setter.
                SetupStates(SpecialColour.None);
            }

            public SpecialColour[] Colours { get; }

            private readonly RectangleF[] _boxes;
            public void SetupStates(SpecialColour colour)
            {
                for (Int32 i = 0; i < _states.Length; i += 1)
                {
                    _states[i] = Animators.Finished(Colours[i] == colour ? ButtonOn : ButtonOff,
                        Duration.Brief, Motion.EaseOut);
                }
            }
            private readonly Animated<Single>[] _states;
            /// <summary>
            /// These are lift values. Slab shifts one side of the box by lift - ButtonOff, so an
            /// off button keeps its box, an on button moves it by -3, and a pressed button moves it
            /// by -5.
            /// </summary>
            private const Single ButtonOn = 2f;
            private const Single ButtonOff = 5f;
            private const Single ButtonDown = 0f;
            private RectangleF _cachedFrame;
            /// <summary>
            /// A value of -1 means nothing is selected, and the Selected getter then reports None.
            /// </summary>
            private Int32 _selected = -1;

            public void LayoutBoxes(RectangleF frame)
            {
                // Relayout is skipped when the frame equals the last one laid out.
                if (frame.Equals(_cachedFrame)) return; else _cachedFrame = frame;
                // Column edges sit at 0, 1/8, 1/4, 1/2, 5/8, 3/4 and 1 of the width. For a frame
                // 400 wide starting at 0, that gives 0, 50, 100, 200, 250, 300 and 400.
                Int32 x0 = (Int32)(frame.Left + 0f * frame.Width);
                Int32 x1 = (Int32)(frame.Left + 0.125f * frame.Width);
                Int32 x2 = (Int32)(frame.Left + 0.25f * frame.Width);
                Int32 x3 = (Int32)(frame.Left + 0.5f * frame.Width);
                Int32 x4 = (Int32)(frame.Left + 0.625f * frame.Width);
                Int32 x5 = (Int32)(frame.Left + 0.75f * frame.Width);
                Int32 x6 = (Int32)(frame.Left + 1f * frame.Width);

                // The height is split into twelfths. For a height of 240, yy = 20 and each box is
                // 25 tall.
                Int32 yy = (Int32)(frame.Height / 12f);
                Int32 yineach = yy + 5;

                Int32 y0 = (Int32)(frame.Top + 0f);
                // The upper four rows start 2·yy apart but are only yy + 5 tall. That leaves a gap
                // of yy - 5 under each row for the bracket labels.
                Int32 y1 = (Int32)(frame.Top + 2 * yy);
                Int32 y2 = (Int32)(frame.Top + 4 * yy);
                Int32 y3 = (Int32)(frame.Top + 6 * yy);
                Int32 y4 = (Int32)(frame.Top + 8 * yy);
                // The lower four rows start only yy apart but are also yy + 5 tall, so each
                // overlaps the next row by 5 units.
                Int32 y5 = (Int32)(frame.Top + 9 * yy);
                Int32 y6 = (Int32)(frame.Top + 10 * yy);
                Int32 y7 = (Int32)(frame.Top + 11 * yy);

                // The upper rows hold four quarter-width boxes each, except the fourth row, which
                // has a half-width middle box. The lower rows hold five boxes of 1/8, 1/8, 3/8,
                // 1/8 and 1/4 width. That makes 15 + 20 = 35 boxes.
                _boxes[00] = RectangleF.FromSides(x0, y0, x2, y0 + yineach);
                _boxes[01] = RectangleF.FromSides(x2, y0, x3, y0 + yineach);
                _boxes[02] = RectangleF.FromSides(x3, y0, x5, y0 + yineach);
                _boxes[03] = RectangleF.FromSides(x5, y0, x6, y0 + yineach);
                _boxes[04] = RectangleF.FromSides(x0, y1, x2, y1 + yineach);
                _boxes[05] = RectangleF.FromSides(x2, y1, x3, y1 + yineach);
                _boxes[06] = RectangleF.FromSides(x3, y1, x5, y1 + yineach);
                _boxes[07] = RectangleF.FromSides(x5, y1, x6, y1 + yineach);
                _boxes[08] = RectangleF.FromSides(x0, y2, x2, y2 + yineach);
                _boxes[09] = RectangleF.FromSides(x2, y2, x3, y2 + yineach);
                _boxes[10] = RectangleF.FromSides(x3, y2, x5, y2 + yineach);
                _boxes[11] = RectangleF.FromSides(x5, y2, x6, y2 + yineach);
                _boxes[12] = RectangleF.FromSides(x0, y3, x2, y3 + yineach);
                _boxes[13] = RectangleF.FromSides(x2, y3, x5, y3 + yineach);
                _boxes[14] = RectangleF.FromSides(x5, y3, x6, y3 + yineach);
                _boxes[15] = RectangleF.FromSides(x0, y4, x1, y4 + yy + 5);
                _boxes[16] = RectangleF.FromSides(x1, y4, x2, y4 + yy + 5);
                _boxes[17] = RectangleF.FromSides(x2, y4, x4, y4 + yy + 5);
                _boxes[18] = RectangleF.FromSides(x4, y4, x5, y4 + yy + 5);
                _boxes[19] = RectangleF.FromSides(x5, y4, x6, y4 + yy + 5);
                _boxes[20] = RectangleF.FromSides(x0, y5, x1, y5 + yy + 5);
                _boxes[21] = RectangleF.FromSides(x1, y5, x2, y5 + yy + 5);
                _boxes[22] = RectangleF.FromSides(x2, y5, x4, y5 + yy + 5);
                _boxes[23] = RectangleF.FromSides(x4, y5, x5, y5 + yy + 5);
                _boxes[24] = RectangleF.FromSides(x5, y5, x6, y5 + yy + 5);
                _boxes[25] = RectangleF.FromSides(x0, y6, x1, y6 + yy + 5);
                _boxes[26] = RectangleF.FromSides(x1, y6, x2, y6 + yy + 5);
                _boxes[27] = RectangleF.FromSides(x2, y6, x4, y6 + yy + 5);
                _boxes[28] = RectangleF.FromSides(x4, y6, x5, y6 + yy + 5);
                _boxes[29] = RectangleF.FromSides(x5, y6, x6, y6 + yy + 5);
                _boxes[30] = RectangleF.FromSides(x0, y7, x1, y7 + yy + 5);
                _boxes[31] = RectangleF.FromSides(x1, y7, x2, y7 + yy + 5);
                _boxes[32] = RectangleF.FromSides(x2, y7, x4, y7 + yy + 5);
                _boxes[33] = RectangleF.FromSides(x4, y7, x5, y7 + yy + 5);
                _boxes[34] = RectangleF.FromSides(x5, y7, x6, y7 + yy + 5);
            }

            public RectangleF Box(SpecialColour colour)
            {
                for (Int32 i = 0; i < Colours.Length; i += 1)
                    if (Colours[i] == colour) return _boxes[i];
                // Colours that are not in the grid, such as None, throw here. Callers only pass
                // entries of Colours or one of the paired colours used for labels.
                throw new ArgumentException(nameof(colour));
            }
            public Animated<Single> State(SpecialColour colour)
            {
                for (Int32 i = 0; i < Colours.Length; i += 1)
                    if (Colours[i] == colour) return _states[i];
                throw new ArgumentException(nameof(colour));
            }
            public SpecialColour Selected
            {
                get => 0 <= _selected && _selected < Colours.Length ? Colours[_selected] : SpecialColour.None;
                set
                {
                    // A value absent from the grid turns every button off and clears _selected,
                    // so the getter then reports None.
                    _selected = -1;
                    for (Int32 i = 0; i < Colours.Length; i += 1)
                    {
                        if (Colours[i] == value)
                        {
                            _selected = i;
                            _states[i] += ButtonOn;
                        }
                        else _states[i] += ButtonOff;
                    }
                }
            }

            public SlabF Slab(Context context, SpecialColour colour)
            {
                // The context advances the animation and supplies the lift for this frame.
                Single lift = context.Animate(State(colour));
                RectangleF box = Box(colour).AdjustSides(0f, lift - ButtonOff, 0f, 0f);
                CornerRadii corners = Radii(colour);
                return new SlabF(box, lift, corners);
            }
            /// <summary>
            /// Paired buttons round opposite corners so each stacked pair reads as one block. Four
            /// shine and edge buttons each round one corner. Every other button has square corners.
            /// </summary>
            private static CornerRadii Radii(SpecialColour colour)
            {
                switch (colour)
                {
                    case SpecialColour.Background: return new CornerRadii(2f, 2f, 0f, 0f);
                    case SpecialColour.Foreground: return new CornerRadii(2f, 2f, 0f, 0f);
                    case SpecialColour.Hint: return new CornerRadii(2f, 2f, 0f, 0f);
                    case SpecialColour.Shine: return new CornerRadii(2f, 2f, 0f, 0f);

                    case SpecialColour.BackgroundStark: return new CornerRadii(0f, 0f, 2f, 2f);
                    case SpecialColour.ForegroundStark: return new CornerRadii(0f, 0f, 2f, 2f);
                    case SpecialColour.Error: return new CornerRadii(0f, 0f, 2f, 2f);
                    case SpecialColour.Bland: return new CornerRadii(0f, 0f, 2f, 2f);

                    case SpecialColour.AnalysisShine: return new CornerRadii(2f, 0f, 0f, 0f);
                    case SpecialColour.AnalysisEdge: return new CornerRadii(0f, 0f, 2f, 0f);
                    case SpecialColour.SymbolicShine: return new CornerRadii(0f, 2f, 0f, 0f);
                    case SpecialColour.SymbolicEdge: return new CornerRadii(0f, 0f, 0f, 2f);
                }
                return CornerRadii.Zero;
            }

            public Object RespondToMouseDown(PointF mouse)
            {
                // The search runs from the last box backwards, so where the lower rows overlap by
                // 5 units, the later box takes the click.
                for (Int32 i = Colours.Length - 1; i >= 0; i -= 1)
                    if (_boxes[i].Contains(mouse, 0f)) { _states[i] += ButtonDown; return i; }
                return null;
            }
            public void RespondToMouseMove(Object motionData, PointF mouse)
            {
                // While the pointer is held, the pressed button stays down only while the pointer
                // is inside its box. Outside the box it falls back to its on or off lift.
                if (motionData is Int32 i)
                {
                    if (_boxes[i].Contains(mouse, 0f)) _states[i] += ButtonDown; else
                    if (_selected == i) _states[i] += ButtonOn;
                    else _states[i] += ButtonOff;
                }
            }
            public void RespondToMouseUp(Object motionData, PointF mouse)
            {
                if (motionData is Int32 i)
                {
                    // A release outside the pressed box cancels the press. The selection is
                    // unchanged, and the move handler has already restored the button's lift.
                    if (!_boxes[i].Contains(mouse, 0f)) return;
                    // Selection is exclusive: only the released button is raised to on, and every
                    // other button is set to off.
                    for (Int32 j = 0; j < _states.Length; j += 1)
                    {
                        if (j == i) _states[j] += ButtonOn; else _states[j] += ButtonOff;
                    }
                    _selected = i;
                }
            }

            /// <summary>
            /// Both returns default to null, so colours not listed get a plain slab with neither
            /// text nor icon.
            /// </summary>
            public void ButtonContent(SpecialColour colour, out String label, out IIcon icon)
            {
                label = null;
                icon = null;
                switch (colour)
                {
                    case SpecialColour.Background: label = "Back"; return;
                    case SpecialColour.Foreground: label = "Fore"; return;
                    case SpecialColour.BackgroundWeak:
                    case SpecialColour.ForegroundWeak: label = "Weak"; return;
                    case SpecialColour.BackgroundFirm:
                    case SpecialColour.ForegroundFirm: label = "Firm"; return;
                    case SpecialColour.Hint: label = "Info"; return;
                    case SpecialColour.Success: label = "Success"; return;
                    case SpecialColour.Warning: label = "Warning"; return;
                    case SpecialColour.Error: label = "Error"; return;
                    case SpecialColour.Shine: label = "Shine"; return;
                    case SpecialColour.Bland: label = "Bland"; return;
                    case SpecialColour.Shade: label = "Shade"; return;
                    case SpecialColour.BackgroundStark:
                    case SpecialColour.ForegroundStark: label = "Stark"; return;
                    case SpecialColour.Analysis: label = "Analysis"; return;
                    case SpecialColour.Input: label = "Input"; return;
                    case SpecialColour.Output: label = "Output"; return;
                    case SpecialColour.Symbolic: label = "Symbolic"; return;
                    case SpecialColour.AnalysisEdge:
                    case SpecialColour.InputEdge:
                    case SpecialColour.OutputEdge:
                    case SpecialColour.SymbolicEdge: label = "Edge"; return;
                    case SpecialColour.AnalysisShine:
                    case SpecialColour.AnalysisLight:
                    case SpecialColour.AnalysisDark:
                    case SpecialColour.InputShine:
                    case SpecialColour.InputLight:
                    case SpecialColour.InputDark:
                    case SpecialColour.OutputShine:
                    case SpecialColour.OutputLight:
                    case SpecialColour.OutputDark:
                    case SpecialColour.SymbolicShine:
                    case SpecialColour.SymbolicLight:
                    case SpecialColour.SymbolicDark:
                        {
                            // The state's Value1 is compared with 5, the ButtonOff lift. Off
                            // buttons show the hollow ring, and any other state shows the filled
                            // dot.
                            Boolean off = State(colour).Value1.Equals(5f);
                            icon = off ? OffIcon : OnIcon;
                            return;
                        }
                }
            }

            /// <summary>
            /// The dot icon is built once on first use and then shared by every grid, because it is
            /// stored in a static field.
            /// </summary>
            private static IIcon OnIcon
            {
                get
                {
                    if (_on != null) return _on;
                    // The icon is drawn on a 24-unit canvas, with a filled circle of radius 4 at
                    // its centre.
                    var icon = new Vector.Builder(24);
                    using (icon.WithFill(SpecialColour.Foreground)) icon.Circle(12, 12, 4);
                    _on = new Vector.VectorIcon(icon);
                    return _on;
                }
            }
            private static IIcon OffIcon
            {
                get
                {
                    if (_off != null) return _off;
                    var icon = new Vector.Builder(24);
                    // The off icon is a ring of radius 3 with a 2-unit edge, drawn in the same
                    // foreground colour as the dot.
                    using (icon.WithEdge(SpecialColour.Foreground, 2)) icon.Circle(12, 12, 3);
                    _off = new Vector.VectorIcon(icon);
                    return _off;
                }
            }
            private static IIcon _on = null, _off = null;
        }

        #endregion Logic backend
    }
}
