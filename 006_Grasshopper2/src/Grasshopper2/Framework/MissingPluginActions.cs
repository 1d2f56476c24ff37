using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

using System;

using EtoDrawing = global::Eto.Drawing;
using EtoForms = global::Eto.Forms;

namespace Grasshopper2.Framework
{
    /// <summary>
    /// One line of the dialog. A pure value - no widget, nothing to dispose.
    /// </summary>
    internal sealed class MissingPluginAction
    {
        /// <summary>
        /// Detail starts empty and the line starts enabled. Callers change them afterwards through
        /// the setters.
        /// </summary>
        public MissingPluginAction(MissingPluginChoice choice, string glyph, string title, OpenColor.Family palette)
        {
            Choice = choice;
            Glyph = glyph;
            Title = title;
            Palette = palette;
            Detail = string.Empty;
            Enabled = true;
        }

        // Which answer this line gives.
        public MissingPluginChoice Choice { get; }

        // One glyph per action is the whole icon.
        public string Glyph { get; }

        // The headline. What the line does, at a glance.
        public string Title { get; }

        // The colour of the lit line.
        public OpenColor.Family Palette { get; }

        // A right-aligned hint. Empty for most.
        public string Tag { get; set; } = string.Empty;

        public string Detail { get; set; }

        // A disabled line is still drawn, but it will not fire.
        public bool Enabled { get; set; }
    }

    internal sealed class MissingPluginActionEventArgs : EventArgs
    {
        public MissingPluginActionEventArgs(MissingPluginChoice choice)
        {
            Choice = choice;
        }

        public MissingPluginChoice Choice { get; }
    }

    /// <summary>
    /// The dialog's answers, drawn as lines rather than buttons. Clicking a line, or pressing Enter on it, commits
    /// that line's answer; Up, Down and Tab only move which line is lit. Escape cancels.
    /// </summary>
    internal sealed class MissingPluginActions : EtoForms.Drawable
    {
        // The height of one line.
        const int RegionHeight = 30;

        // Where the glyph goes.
        const int GlyphWidth = 28;

        // The margin of the text on either side.
        const int Inset = 10;

        // Between two lines. RegionHeight plus the gap is the pitch.
        const int Gap = 4;
        const float Radius = 5f;

        /// <summary>
        /// For example, with three lines the second starts at y = 34, and the control is 3 * 34 - 4
        /// = 98 high.
        /// </summary>
        const int Pitch = RegionHeight + Gap;

        readonly MissingPluginAction[] _actions;
        int _focus;

        // While set, neither clicks nor keys commit anything.
        bool _busy;

        // Colour steps of the lit line, on a pale and on a dark dialog.
        const int FillOnPale = 8;
        const int EdgeOnPale = 9;
        const int TextOnPale = 0;
        const int TagOnPale = 3;
        const int FillOnDark = 2;
        const int EdgeOnDark = 0;
        const int TextOnDark = 9;
        const int TagOnDark = 7;

        public MissingPluginActions(MissingPluginAction[] actions)
        {
            // A null array is treated as no lines, so later loops and length checks never see
            // null.
            _actions = actions ?? Array.Empty<MissingPluginAction>();

            CanFocus = true;
            // The last line has no gap below it, so one Gap is taken off. Max keeps an empty list
            // at 0 rather than -4.
            Height = Math.Max(0, _actions.Length * Pitch - Gap);

            MouseMove += OnMouseMove;
            MouseDown += OnMouseDown;
            KeyDown += OnKeyDown;

            GotFocus += (s, e) => Invalidate();
            LostFocus += (s, e) => Invalidate();
        }

        public MissingPluginAction[] Actions => _actions;

        /// <summary>Which line is lit, and so which answer a Return gives.</summary>
        public int FocusedIndex
        {
            get => _focus;
            set
            {
                // Out-of-range values stick at the first or last line, so Up and Down stop at the
                // ends rather than wrapping. With no lines, this gives 0, and Focused then returns
                // null.
                int clamped = Math.Max(0, Math.Min(_actions.Length - 1, value));
                if (clamped == _focus)
                    return;

                _focus = clamped;
                Invalidate();
                // Raised only on a real change, after the repaint has been requested.
                FocusedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public MissingPluginAction Focused
        {
            get => _focus >= 0 && _focus < _actions.Length ? _actions[_focus] : null;
        }

        // While busy, input is ignored, so no answer can be chosen.
        public bool Busy
        {
            get => _busy;
            set
            {
                // Repaints only on a change, because the line colours depend on Busy.
                if (_busy == value)
                    return;

                _busy = value;
                Invalidate();
            }
        }

        public event EventHandler FocusedChanged;
        public event EventHandler<MissingPluginActionEventArgs> Activated;

        /// <summary>
        /// Lights the line that gives the choice, without committing.
        /// </summary>
        public void FocusOn(MissingPluginChoice choice)
        {
            // The first line with that choice wins. An unknown choice leaves the lit line as it
            // is.
            for (int i = 0; i < _actions.Length; i++)
            {
                if (_actions[i].Choice == choice)
                {
                    FocusedIndex = i;
                    return;
                }
            }
        }

        int IndexAt(EtoDrawing.PointF point)
        {
            if (point.Y < 0)
                return -1;

            // For example, y = 40 is row 1 (40 - 34 = 6 < 30). y = 32 is row 0 but falls in the
            // gap (32 >= 30), so it gives -1.
            int candidate = (int)(point.Y / Pitch);
            if (candidate < 0 || candidate >= _actions.Length)
                return -1;

            // The gap between two rows is not either of them.
            return point.Y - candidate * Pitch < RegionHeight ? candidate : -1;
        }

        EtoDrawing.RectangleF RegionAt(int index)
        {
            return new EtoDrawing.RectangleF(0, index * Pitch, Width, RegionHeight);
        }

        void OnMouseMove(object sender, EtoForms.MouseEventArgs e)
        {
            if (_busy)
                return;

            // Over a gap or below the last line, the lit line stays where it was.
            int index = IndexAt(e.Location);
            if (index >= 0)
                FocusedIndex = index;
        }

        void OnMouseDown(object sender, EtoForms.MouseEventArgs e)
        {
            if (_busy)
                return;

            int index = IndexAt(e.Location);
            if (index < 0)
                return;

            // Taking focus first means later keys reach this control.
            Focus();
            FocusedIndex = index;
            // The click commits at once. Activate still drops disabled lines.
            Activate(_actions[index]);

            e.Handled = true;
        }

        void OnKeyDown(object sender, EtoForms.KeyEventArgs e)
        {
            if (_busy)
                return;

            switch (e.Key)
            {
                case EtoForms.Keys.Enter:
                    if (Focused != null)
                        Activate(Focused);
                    e.Handled = true;
                    break;

                case EtoForms.Keys.Down:
                    FocusedIndex = _focus + 1;
                    e.Handled = true;
                    break;

                case EtoForms.Keys.Up:
                    FocusedIndex = _focus - 1;
                    e.Handled = true;
                    break;

                // Tab moves through in either direction, and wraps.
                case EtoForms.Keys.Tab:
                    int step = e.Shift ? -1 : 1;
                    // Adding the length before the modulo keeps Shift+Tab from line 0 positive: (0
                    // - 1 + n) % n = n - 1.
                    int next = (_focus + step + _actions.Length) % _actions.Length;
                    FocusedIndex = next;
                    e.Handled = true;
                    break;

                case EtoForms.Keys.Escape:
                    // Escape answers Cancel even when no line gives Cancel or the lit line is
                    // disabled.
                    Choose(MissingPluginChoice.Cancel);
                    e.Handled = true;
                    break;
            }
        }

        void Activate(MissingPluginAction action)
        {
            // A disabled line can be lit, but it raises no event.
            if (action == null || !action.Enabled)
                return;

            Activated?.Invoke(this, new MissingPluginActionEventArgs(action.Choice));
        }

        // Answers without any particular line being lit, so no line's state is asked.
        void Choose(MissingPluginChoice choice)
        {
            Activated?.Invoke(this, new MissingPluginActionEventArgs(choice));
        }

        protected override void OnPaint(EtoForms.PaintEventArgs e)
        {
            base.OnPaint(e);

            EtoDrawing.Graphics graphics = e.Graphics;

            EtoDrawing.Font body = OsFonts.Default();
            EtoDrawing.Font heading = OsFonts.Bold();

            bool pale = PaleBackground;

            for (int i = 0; i < _actions.Length; i++)
            {
                MissingPluginAction action = _actions[i];
                bool focused = i == _focus;
                // Busy greys every line, even enabled ones.
                bool active = action.Enabled && !_busy;

                EtoDrawing.RectangleF region = RegionAt(i);

                EtoDrawing.Color ink = active
                    ? EtoDrawing.SystemColors.ControlText
                    : EtoDrawing.SystemColors.DisabledText;

                EtoDrawing.Color hint = EtoDrawing.SystemColors.DisabledText;

                // The lit line gets a coloured band of its own height, and its text is drawn in the same colour.
                if (focused)
                {
                    // A disabled or busy lit line keeps its band, but in gray instead of its own
                    // palette.
                    OpenColor.Family verb = active ? action.Palette : OpenColor.Family.Gray;

                    // The half-pixel inset keeps the edge stroke, centred on the path, inside the
                    // line's own region.
                    using (EtoDrawing.GraphicsPath band = EtoDrawing.RectangleF.Inflate(region, -0.5f, -0.5f).ToRoundedRectangle(Radius))
                    {
                        graphics.FillPath(OpenColor.Create(verb, pale ? FillOnPale : FillOnDark), band);
                        graphics.DrawPath(OpenColor.Create(verb, pale ? EdgeOnPale : EdgeOnDark), band);
                    }

                    // Text on the lit line takes the palette step that contrasts with its fill: 0
                    // on a pale dialog, 9 on a dark one.
                    ink = OpenColor.Create(verb, pale ? TextOnPale : TextOnDark);

                    hint = OpenColor.Create(verb, pale ? TagOnPale : TagOnDark);
                }
                else
                {
                    using (EtoDrawing.GraphicsPath box = region.ToRoundedRectangle(Radius))
                        graphics.FillPath(Tint(EtoDrawing.SystemColors.ControlText, 0.05f), box);
                }

                EtoDrawing.PointF glyphAt = new EtoDrawing.PointF(Inset, region.Y + (RegionHeight - body.LineHeight) / 2f);
                graphics.DrawText(body, ink, glyphAt, action.Glyph);

                EtoDrawing.PointF titleAt = new EtoDrawing.PointF(Inset + GlyphWidth, region.Y + (RegionHeight - heading.LineHeight) / 2f);
                // Only the lit line's title is bold. Both are placed using the bold font's line
                // height, so the title does not shift when lit.
                graphics.DrawText(focused ? heading : body, ink, titleAt, action.Title);

                // A trailing hint, at the right edge rather than close to its title.
                if (!string.IsNullOrEmpty(action.Tag))
                {
                    EtoDrawing.SizeF width = graphics.MeasureString(body, action.Tag);
                    // Measured each paint, so the tag stays right-aligned when the control is
                    // resized.
                    EtoDrawing.PointF tagAt = new EtoDrawing.PointF(this.Width - Inset - width.Width, region.Y + (RegionHeight - body.LineHeight) / 2f);

                    graphics.DrawText(body, hint, tagAt, action.Tag);
                }
            }
        }

        // Whether the dialog body is pale.
        static bool PaleBackground
        {
            get
            {
                EtoDrawing.Color background = EtoDrawing.SystemColors.ControlBackground;

                // 0.299, 0.587, 0.114 - eye response, not sRGB weights.
                float brightness = 0.299f * background.R + 0.587f * background.G + 0.114f * background.B;

                return brightness > 0.5f;
            }
        }

        static EtoDrawing.Color Tint(EtoDrawing.Color colour, float alpha)
        {
            return new EtoDrawing.Color(colour.R, colour.G, colour.B, alpha);
        }
    }
}
