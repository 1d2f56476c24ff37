/*
 * A drawable panel that stacks child controls vertically under a centred caption, optionally
 * framed by a rounded box or by a top rule broken around the caption. Height is kept equal to the
 * padding plus the stack's preferred height. It is recomputed in the constructor, after every
 * AddControls, and whenever a child reports a size change, which is why ReplaceControls detaches
 * that handler first. The caption font is computed once and shared by all frames.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Eto.Forms
{
    public class NamedFrame : Drawable
    {
        public const int Radius = 3;
        public const int HalfLabel = 6;
        public const int FullLabel = 2 * HalfLabel;

        readonly StackLayout _layout;
        private static Font? _font;

        public NamedFrame(string? label, params Control[] controls)
        {
            // A blank or whitespace label is replaced with a placeholder, so the caption and its
            // measured width are never empty.
            if (string.IsNullOrWhiteSpace(label))
                label = "(---)";
            else
                label = label.Trim();

            // A top padding of three half-labels (18 pixels) leaves room for the 12-pixel caption
            // band above the stack.
            Padding = new Padding(HalfLabel, HalfLabel * 3, HalfLabel, HalfLabel / 2);
            LabelText = label;
            // Adds one half-label (6 pixels) to the measured text, which leaves a small margin on
            // each side of the centred caption.
            LabelWidth = Font.MeasureString(label).Width + HalfLabel;

            _layout = new StackLayout
            {
                Spacing = 2,
                Orientation = Orientation.Vertical,
                VerticalContentAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };

            Styling = FrameStyling.Default;
            Content = _layout;

            if (controls != null)
                AddControls(controls);

            Height = FrameHeight;
        }

        private static Font Font
        {
            get
            {
                // The font is chosen on first use only, so later changes to UserDays have no
                // effect. Up to 5 days gives the normal size, 15 or more gives the small size, and
                // between them the size blends linearly; for example, 10 days gives ἐ 0.5, halfway
                // between the two.
                if (_font == null)
                {
                    var days = (int)Grasshopper2.Settings.UserDays;
                    if (days <= 5)
                        _font = StandardFonts.Sans(FontSize.Normal);
                    else if (days >= 15)
                        _font = StandardFonts.Sans(FontSize.Small);
                    else
                    {
                        var ἐ = (days - 5) / 10f;
                        var normal = StandardFonts.Sans(FontSize.Normal);
                        var small = StandardFonts.Sans(FontSize.Small);
                        _font = normal.Resize((1 - ἐ) * normal.Size + (0 + ἐ) * small.Size);
                    }
                }
                return _font;
            }
        }

        public string LabelText { get; }
        private float LabelWidth { get; }
        private RectangleF LabelBounds => new RectangleF(0.5f * Width - 0.5f * LabelWidth, 0, LabelWidth, FullLabel);

        public int FrameHeight => Padding.Vertical + StackHeight;
        private int StackHeight => (int)_layout.GetPreferredSize().Height;

        public FrameStyling Styling { get; set; }
        public IEnumerable<Control> FrameControls => _layout.Controls;

        public void AddControls(params Control[] controls)
        {
            if (!controls.IsNullOrEmpty())
            {
                foreach (var control in controls)
                {
                    if (control != null)
                    {
                        _layout.Items.Add(control);
                        control.SizeChanged += ControlSizeChangedHandler;
                    }
                }
            }
            Height = FrameHeight;
        }

        public void ReplaceControls(params Control[] controls)
        {
            // Handlers are detached from a snapshot of the items before they are removed, so
            // removed controls no longer resize this frame.
            foreach (var control in _layout.Items.ToArrayUnsafe())
                control.Control.SizeChanged -= ControlSizeChangedHandler;
            _layout.RemoveAll();
            AddControls(controls);
        }

        private void ControlSizeChangedHandler(object? sender, EventArgs e)
        {
            Height = FrameHeight;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var availBounds = new RectangleF(0, 0, Width, Height);
            availBounds = availBounds.AdjustSides(-1, -7, -2, -2);

            var lineColour = SystemColors.ControlText.WithA(0.4f);
            var textColour = SystemColors.ControlText.WithA(0.7f);
            var labelBounds = LabelBounds;

            if (Styling.HasFlag(FrameStyling.Box))
            {
                using (var rounded = availBounds.ToRoundedRectangle(Radius))
                    e.Graphics.DrawPath(lineColour, rounded);

                if (Styling.HasFlag(FrameStyling.Label))
                {
                    // A 3-pixel line in the background colour erases the box's top edge under the
                    // caption, which leaves a gap for the text.
                    using (var erase = new Pen(BackgroundColor, 3))
                        e.Graphics.DrawLine(erase, availBounds.MiddleTop.Move(-labelBounds.Width / 2, 0), availBounds.MiddleTop.Move(labelBounds.Width / 2, 0));
                }
            }
            else if (Styling.HasFlag(FrameStyling.Line))
            {
                if (Styling.HasFlag(FrameStyling.Label))
                {
                    e.Graphics.DrawLine(lineColour, availBounds.TopLeft.Move(HalfLabel, 0), availBounds.MiddleTop.Move(-labelBounds.Width / 2, 0));
                    e.Graphics.DrawLine(lineColour, availBounds.TopRight.Move(-HalfLabel, 0), availBounds.MiddleTop.Move(+labelBounds.Width / 2, 0));
                }
                else
                    e.Graphics.DrawLine(lineColour, availBounds.TopLeft.Move(HalfLabel, 0), availBounds.TopRight.Move(-HalfLabel, 0));
            }

            if (Styling.HasFlag(FrameStyling.Label))
                e.Graphics.DrawCenteredText(new PointF(Width * 0.5f, FullLabel / 2), Font, textColour, LabelText);
        }
    }
}
