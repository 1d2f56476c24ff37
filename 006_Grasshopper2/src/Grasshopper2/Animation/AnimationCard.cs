using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Animation
{
    /// <summary>
    /// One animated object as a card, with its enable, remove and frame count buttons and its two limit fields.
    /// </summary>
    internal sealed class AnimationCard : global::Eto.Forms.Drawable
    {
        private static readonly TimeSpan DwellDelay = TimeSpan.FromMilliseconds(800);

        /// <summary>
        /// Initial height of the card, replaced once the buttons can be measured in <see cref="OnLoadComplete"/>.
        /// </summary>
        public const int CardHeight = 78;
        private int _rowHeight;

        // Hosted-control geometry in logical pixels. The row height is read from the live controls when
        // they can be measured and falls back to a fixed value otherwise.
        private const int IconSize = 24;
        private const int Inset = 8;
        private const int RowGap = 8;      // vertical gap between the two button rows
        private const int ButtonGap = 6;
        private const int SeparatorWidth = 22;
        private const int FallbackRowHeight = 26;
        private const int LimitWidth = 120;
        private const int LimitGap = 8;
        private const int LimitRadius = 4;
        private const int Radius = 6;
        private const float FocusThickness = 3f;

        private readonly Document _document;
        private readonly IDocumentObject _object;
        private readonly IIcon? _icon;
        private readonly global::Eto.Forms.PixelLayout _layout;
        private readonly bool _missing;

        // Limits as shown, which may differ from those stored on the binding.
        private IObjectState? _start;
        private IObjectState? _end;

        private DelayedMethod? _dwell;
        private string _title = string.Empty;
        private int _hovered = -1;   // 0 start, 1 end, -1 none

        public AnimationCard(AnimationBinding binding, Document document)
        {
            Binding = binding;
            _document = document;
            Height = CardHeight;
            // Missing means not animatable, not only absent. An object that stays in the document
            // but cannot animate still supplies the title and icon, while its limits show the
            // notice.
            IAnimatableObject? animatable = binding.Resolve(document);
            bool missing = animatable is null;
            _object = document?.Objects.Find(binding.ObjectId);
            _icon = _object?.Icon;
            _missing = missing;
            _enabled = binding.Enabled;

            Enable = AnimationUi.Push(string.Empty, null);
            // Only the card's own flag flips here. The binding is untouched, and the host receives
            // the new value through EnableToggled.
            Enable.Click += (sender, e) => { _enabled = !_enabled; ShowEnabled(); EnableToggled?.Invoke(this, _enabled); };

            RemoveButton = AnimationUi.Push("Remove", null);
            // With a null animatable this leaves both limits null, so an unresolved card shows
            // empty fields.
            binding.ResolveLimits(animatable, out IObjectState? seedStart, out IObjectState? seedEnd);
            _start = seedStart;
            _end = seedEnd;
            // 0 when the object cannot be resolved. This also disables the Use Frames button
            // below.
            _ideal = animatable is null ? 0L : animatable.SuggestedFrameCount(seedStart, seedEnd);
            Ideal = AnimationUi.Push("Use Frames",
                _ideal > 0
                    ? $"Set the whole animation to {_ideal} frames, which is the natural amount according to this object."
                    : "This object does not suggest a frame count for its current range.");
            Ideal.Enabled = _ideal > 0;

            ShowTitle();
            ShowEnabled();

            // Every button starts at the origin. Arrange moves them once the card has a width.
            _layout = new global::Eto.Forms.PixelLayout();
            _layout.Add(Enable, 0, 0);
            _layout.Add(RemoveButton, 0, 0);
            _layout.Add(Ideal, 0, 0);
            Content = _layout;

            // Unsubscribed in Dispose. Otherwise the object's event would keep this card alive.
            if (_object is not null)
                _object.NameChanged += NameChangedHandler;
        }

        // Measured rather than left to the view, so the card reserves the height its buttons actually
        // need instead of the fixed fallback.
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            try
            {
                int measured = (int)Math.Ceiling(RemoveButton.GetPreferredSize().Height);
                if (measured > 0)
                {
                    _rowHeight = measured;
                    // For example, a measured row of 26 gives 26 * 2 + 8 + 8 * 2 = 76, slightly
                    // below the initial 78.
                    int needed = measured * 2 + RowGap + Inset * 2;
                    if (needed != Height)
                        Height = needed;
                }
                Arrange();
            }
            catch (Exception ex) { Diagnostics.Logger.Add(ex, "AnimationCard.OnLoadComplete()"); }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Arrange();
        }

        private void Arrange()
        {
            // Height is set in the constructor before _layout exists, so a size change can arrive
            // with no layout yet. A zero width means the card has not been laid out.
            if (_layout is null || Width < 1) return;

            Size removeSize = Measure(RemoveButton);
            Size enableSize = Measure(Enable);
            Size idealSize = Measure(Ideal);

            float right = Width - Inset;
            // Remove sits against the right inset with Enable to its left, and Ideal is
            // right-aligned on the second row.
            Place(RemoveButton, right - removeSize.Width, RowTop(0), removeSize);
            Place(Enable, right - removeSize.Width - ButtonGap - enableSize.Width, RowTop(0), enableSize);
            Place(Ideal, right - idealSize.Width, RowTop(1), idealSize);
        }

        private Size Measure(global::Eto.Forms.Control control)
        {
            global::Eto.Drawing.SizeF s = control.GetPreferredSize();
            return new Size((int)Math.Ceiling(s.Width), (int)Math.Ceiling(s.Height));
        }

        private void Place(global::Eto.Forms.Control control, float x, float top, Size size)
        {
            // Centres the control in its row. For example, a row of 26 and a control of 22 put it
            // 2 below the row top.
            float y = top + (RowHeight - size.Height) / 2f;
            _layout!.Move(control, (int)Math.Round(x), (int)Math.Round(y));
        }

        /// <summary>
        /// Row height the buttons occupy, measured from the host's own control when possible so the drawing
        /// and the hit testing agree about where the limit boxes are.
        /// </summary>
        private int RowHeight => _rowHeight > 0 ? _rowHeight : FallbackRowHeight;

        /// <summary>Top of row 0 (title and enable) or row 1 (limits and Use Frames), keyed to the buttons.</summary>
        private float RowTop(int row) => Inset + row * (RowHeight + RowGap);

        public AnimationBinding Binding { get; }

        /// <summary>Button the host handles to remove this object from the animation.</summary>
        public global::Eto.Forms.Button RemoveButton { get; }

        /// <summary>Sets the whole animation to the count this object prefers.</summary>
        public global::Eto.Forms.Button Ideal { get; }

        /// <summary>Includes or excludes this object from the animation. The only button that toggles.</summary>
        public global::Eto.Forms.Button Enable { get; }

        public event EventHandler<bool>? EnableToggled;

        private void ShowEnabled()
        {
            Enable.Text = _enabled ? "Animated" : "Ignored";
            Color state = _enabled ? OpenColor.Lime6 : OpenColor.Red8;
            Enable.BackgroundColor = state;
            Enable.TextColor = state.Contrast(0.9f);
            Enable.ToolTip = _enabled
                ? "This object is animated. Press to leave it where it is instead."
                : "This object is left where it is. Press to animate it.";
        }

        public event EventHandler<bool>? LimitClicked;   // bool: true = first frame, false = last frame

        /// <summary>
        /// Replaces the two limits wholesale, so a cancelled edit can put back exactly the states it showed
        /// rather than rebuilding them from the binding, whose seeding reads the live object.
        /// </summary>
        public void ShowLimits(IObjectState? start, IObjectState? end)
        {
            _start = start;
            _end = end;
            Invalidate();
        }

        /// <summary>
        /// Frame count this object suggests for its range, or 0 when it states no preference.
        /// </summary>
        public long IdealFrameCount => _ideal;
        private readonly long _ideal;

        private bool _enabled;

        private void NameChangedHandler(object? sender, ObjectNameEventArgs e)
        {
            // The callback is posted to the UI thread. The card may be disposed before it runs,
            // hence the check.
            global::Eto.Forms.Application.Instance.AsyncInvoke(() => { if (!IsDisposed) ShowTitle(); });
        }

        private void ShowTitle()
        {
            // No object found, so ResolveName produces its missing-object text.
            if (_object is null) { _title = Binding.ResolveName(_document); Invalidate(); return; }

            string typeName = _object.Nomen.Name ?? string.Empty;
            string label = _object.DisplayName;
            // Same object, same string: do not repeat it.
            if (string.IsNullOrWhiteSpace(label)
             || string.Equals(typeName, label.Trim(), StringComparison.Ordinal))
                _title = typeName;
            else
                _title = typeName + ", " + label;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color background = BackgroundColour;

            // Cleared to the well colour so the corners outside the rounded outline match the surroundings.
            e.Graphics.Clear(AnimationWell.WellColour);

            using (GraphicsPath outline = new RectangleF(0.5f, 0.5f, Width - 1f, Height - 1f).ToRoundedRectangle(Radius))
            {
                e.Graphics.FillPath(background, outline);
                e.Graphics.DrawPath(EdgeColour, outline);
            }

            DrawTitle(e.Graphics, background);
            DrawLimits(e.Graphics, background);

            IIcon? icon = _icon;
            if (icon is not null)
            {
                using ControlGraphics graphics = new ControlGraphics(e.Graphics, new RectangleF(0, 0, Width, Height));
                // The icon is centred on the whole card height, not on either row.
                RectangleF box = new RectangleF(Inset, (Height - IconSize) / 2f, IconSize, IconSize);
                icon.Draw(new IconContext(graphics.ControlContext, box, background));
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// The object's name in bold type, left-aligned on the first row beside the enable button.
        /// </summary>
        private void DrawTitle(Graphics graphics, Color background)
        {
            if (string.IsNullOrWhiteSpace(_title)) return;

            // Past the icon, up to the enable button, so the name is not drawn beneath the buttons.
            const int left = Inset + IconSize + 8;
            int right = Enable.Bounds.Left;
            // Before Arrange runs, Enable sits at the origin, so its left edge cannot serve as the
            // limit.
            if (right <= left) right = Width - Inset;   // the buttons are not positioned yet
            float halfHeight = RowTop(0);
            RectangleF frame = RectangleF.FromSides(left, halfHeight, right - ButtonGap, halfHeight + RowHeight);
            if (frame.Width < 2) return;

            using SolidBrush brush = new SolidBrush(_missing ? background.Contrast(0.45f) : background.Contrast(0.85f));
            GraphicsExtensionMethods.DrawTextInFrame(graphics, StandardFonts.Sans(FontSize.Normal, FontStyle.Bold),
                brush, _title, frame, TextAlignment.Left);
        }

        /// <summary>
        /// The two limit boxes, each showing its state, with the word "to" between.
        /// A missing object shows a notice instead.
        /// </summary>
        private void DrawLimits(Graphics graphics, Color background)
        {
            if (_missing)
            {
                Color faint = background.Contrast(0.50f);
                using ControlGraphics data = new ControlGraphics(graphics, new RectangleF(0, 0, Width, Height));
                data.ControlContext.Graphics.DrawAnchoredText(
                    StandardFonts.Sans(FontSize.Normal, FontStyle.None), faint, "This object is not in the document.",
                    TextAnchor.CentreLeft, new PointF(LimitLeft, Height * 0.72f));
                return;
            }

            Color fill = background.Contrast(0.10f);
            Color edge = background.Contrast(0.28f);

            using ControlGraphics gfx = new ControlGraphics(graphics, new RectangleF(0, 0, Width, Height));
            Context ctx = gfx.ControlContext;

            for (int index = 0; index < 2; index++)
            {
                RectangleF bounds = LimitBounds(index);
                IObjectState? state = index == 0 ? _start : _end;

                // The word between the two boxes.
                if (index == 1)
                {
                    // The word fills the gap between the right edge of the start box and the left
                    // edge of the end box.
                    RectangleF mark = RectangleF.FromSides(LimitBounds(0).Right, bounds.Top, bounds.Left, bounds.Bottom);
                    using SolidBrush brush = new SolidBrush(background.Contrast(0.45f));
                    GraphicsExtensionMethods.DrawTextInFrame(graphics, StandardFonts.Sans(FontSize.Normal, FontStyle.None), brush, "to", mark, TextAlignment.Center);
                }

                // Field, rounded and edged, since these are editable.
                using GraphicsPath path = bounds.ToRoundedRectangle(LimitRadius);
                graphics.FillPath(fill, path);

                // Clipped so a state's display cannot paint outside its rounded field.
                graphics.SetClip(path);
                state?.Display(ctx, bounds, fill);
                graphics.ResetClip();

                using Pen outline = _hovered == index
                    ? new Pen(SystemColors.Highlight, FocusThickness)
                    : new Pen(edge, 1f);
                graphics.DrawPath(outline, path);
            }
        }

        /// <summary>
        /// Row 1 begins past the icon's column, in line with the title.
        /// </summary>
        private float LimitLeft => Inset + IconSize + 8;

        private static Color BackgroundColour => OsColours.WindowBackground;

        private static Color EdgeColour => OsColours.WindowBackground.Contrast(0.22f);

        private RectangleF LimitBounds(int index)
        {
            // LimitLeft is 8 + 24 + 8 = 40, so the start box spans 40 to 160 and the end box 190
            // to 310. Over tests the same rectangles, so drawing and hit testing agree.
            return new RectangleF(LimitLeft + (LimitWidth + SeparatorWidth + LimitGap) * index, RowTop(1), LimitWidth, RowHeight);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            int over = Over(e.Location);
            // Moving within the same box only kicks the dwell again. Hover would return early and
            // skip it.
            if (over == _hovered) { if (over >= 0) Dwell(); return; }
            Hover(over);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            Hover(-1);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            int over = Over(e.Location);
            if (over < 0) return;

            // True for the start box, false for the end box. The event is marked handled so the
            // press goes no further.
            LimitClicked?.Invoke(this, over == 0);
            e.Handled = true;
        }

        /// <summary>0 over the start box, 1 over the end box, -1 over neither.</summary>
        private int Over(PointF point)
        {
            // A missing object draws no limit boxes, so nothing there can be hovered or clicked.
            if (_missing) return -1;
            for (int index = 0; index < 2; index++)
                if (LimitBounds(index).Contains(point)) return index;
            return -1;
        }

        private void Hover(int index)
        {
            if (_hovered == index) return;
            _hovered = index;
            Invalidate();
            Cursor = index < 0 ? global::Eto.Forms.Cursors.Default : global::Eto.Forms.Cursors.Pointer;
            // Hidden on every change, so a tooltip for the previous box never stays up over
            // another one.
            Frame.Hide();
            if (index < 0) return;
            Dwell();
        }

        private void Dwell()
        {
            // Created on first use and reused for every later hover.
            _dwell ??= new DelayedMethod(DwellHandler, DwellDelay, int.MaxValue, false);
            _dwell.Kick();
        }

        private void DwellHandler()
        {
            // The delay can expire after the pointer has left or the card was disposed.
            if (IsDisposed || _hovered < 0) return;
            bool first = _hovered == 0;
            Frame.Show(_icon,
                first ? "First Frame" : "Last Frame",
                first
                    ? "State of this object at the start of the animation. Click to assign the object's current state to this field."
                    : "State of this object at the end of the animation. Click to assign the object's current state to this field.",
                false, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stopped so a pending dwell cannot show a tooltip for a disposed card.
                _dwell?.Stop();
                if (_object is not null)
                    _object.NameChanged -= NameChangedHandler;
            }
            base.Dispose(disposing);
        }
    }
}
