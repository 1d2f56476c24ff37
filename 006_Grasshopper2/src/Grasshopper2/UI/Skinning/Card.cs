using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Slider;
using Colour = Grasshopper2.Types.Colour.Colour;
using FontSize = Grasshopper2.Eto.Drawing.FontSize;
using StandardFonts = Grasshopper2.Eto.Drawing.StandardFonts;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Skinning
{
    /// <summary>A small floating panel that reshapes one part of the skin being edited.</summary>
    /// <remarks>
    /// A card reads and writes the live <see cref="SkinDefinition"/> directly, so all it asks for
    /// afterwards is that the canvas be notified; the edit has already been applied.
    /// </remarks>
    internal abstract class Card : FlexControl
    {
        /// <summary>Width shared by every card, however tall.</summary>
        protected const int CardWidth = 348;
        protected const float Pad = 8;
        protected const float LabelWidth = 80;
        protected const float RegionHeight = 24;
        protected const float RowStride = 32;
        protected const float RegionRadius = 6;
        protected const float RemoveWidth = 18;
        protected const float SwatchGap = 2;

        protected static readonly Font LabelFont = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
        protected static readonly Font ValueFont = StandardFonts.Mono(FontSize.Small, FontStyle.None);

        private Form _form;
        private bool _holdOpen;
        private bool _closed;

        /// <summary>The one card open at a time, anywhere in the process.</summary>
        private static Form _open;

        /// <summary>
        /// Cards take no pan or zoom and show no scrollbars; they are fixed-size panels that lay
        /// out at whole-pixel origins. Dragging an empty area moves the window through
        /// DragResponder.
        /// </summary>
        protected Card(SkinEditorCanvas canvas)
        {
            Canvas = canvas ?? throw new ArgumentNullException("canvas");
            BackgroundColor = SystemColors.Control;
            AllowPan = false;
            AllowZoom = false;
            AutoWindowSelect = false;
            DrawScrollbars = false;
            DrawContentBoundary = false;
            IntegerOrigin = true;
            RegisterIResponsive(new DragResponder(this));
            MouseDwellDelay = TimeSpan.FromMilliseconds(300);
        }

        /// <summary>The canvas the edits land on.</summary>
        protected SkinEditorCanvas Canvas { get; }

        /// <summary>The skin currently being edited.</summary>
        protected SkinDefinition Definition { get { return Canvas.Definition; } }

        /// <summary>True once a restructuring edit has been made and the controls shown no longer match the spec.</summary>
        protected bool Stale { get; private set; }

        /// <summary>How large this card wants to be.</summary>
        protected abstract Size PreferredSize { get; }

        /// <summary>Opens <paramref name="card"/> below <paramref name="screenBox"/>, replacing whatever was open.</summary>
        protected static void Show(Card card, string title, RectangleF screenBox)
        {
            // Only one card may be open at once, so the previous card is closed first. Its Closed
            // handler clears _open before the new form is stored below.
            _open?.Close();

            var canvas = card.Canvas;
            var form = new Form { Topmost = true, Title = title };
            card._form = form;
            BorderlessPopup.Dress(form, card, card.PreferredSize, 10f, 6);

            // A click on the canvas closes the card. The handler is a named local so that Closed
            // can unsubscribe it; otherwise the canvas would keep the closed form alive.
            void canvasFocused(object _, EventArgs __) { form.Close(); }
            canvas.GotFocus += canvasFocused;

            // Losing focus closes the card, except while a colour picker opened from it is up.
            form.LostFocus += (_, __) =>
            {
                // _holdOpen is set by PickColour while the picker window has focus. Without it,
                // opening the picker would close the card it was opened from.
                if (!card._holdOpen) form.Close();
            };

            form.Closed += (_, __) =>
            {
                // _closed stops a pending Restructure rebuild and stops the picker from refocusing
                // a card that is gone.
                card._closed = true;
                canvas.GotFocus -= canvasFocused;
                // Cleared only if it still points at this form. A newer card may already have
                // replaced it, and that entry must survive this close.
                if (ReferenceEquals(_open, form)) _open = null;
            };

            form.Shown += (_, __) =>
            {
                // The card is placed after it is shown, when form.Width is known. It is centred
                // horizontally under screenBox and sits 6 pixels below it. ShadowMargin is
                // subtracted so the visible edge, not the shadow, lands at that spot.
                form.Location = new Point(
                    (int)(screenBox.MiddleX - 0.5f * form.Width),
                    (int)(screenBox.Bottom + 6f) - BorderlessPopup.ShadowMargin);
                form.LimitFormToScreen();
            };

            // Stored before Show, so a Closed raised during Show still finds and clears it.
            _open = form;
            form.Show();
        }

        /// <summary>Sizes the card and its window to <see cref="PreferredSize"/>.</summary>
        protected void Resize()
        {
            // Card size, frame size and window client size are all taken from one PreferredSize
            // reading, so they agree.
            var size = PreferredSize;
            var frame = BorderlessPopup.FrameSize(size, 6);
            Size = size;

            // A drawable hosted inside a panel sizes to the panel, not the other way around, and
            // the form centres the panel rather than the drawable. Size whichever actually decides
            // the geometry.
            if (Parent is Drawable panel) panel.Size = frame;
            // The window is sized to the frame, which includes the popup border, not to the bare
            // card size.
            if (ParentWindow != null) ParentWindow.ClientSize = frame;

            // Bounds are in card coordinates starting at 0,0, not in window coordinates.
            Resized(new RectangleF(0, 0, size.Width, size.Height));
        }

        /// <summary>Lets a card react to its geometry being recomputed after a resize.</summary>
        protected virtual void Resized(RectangleF bounds) { }

        /// <summary>True when the point is not over any of the card's controls, so a drag there moves the card.</summary>
        protected abstract bool IsInactive(PointF point);

        /// <summary>Rebuilds the controls to match the current definition.</summary>
        protected abstract void Rebuild();

        #region widgets

        /// <summary>A slider with its value clamped to the given range and shown on a label grip.</summary>
        protected static Grasshopper2.UI.Slider.Slider CreateSlider(RectangleF bounds, double value, double min, double max, int decimals, string format)
        {
            // The value is clamped before it reaches UiNumber, so a definition holding an
            // out-of-range value still opens at the nearest end of the slider.
            var clamped = Math.Max(min, Math.Min(max, value));
            return new Grasshopper2.UI.Slider.Slider(new UiNumber(decimals, (decimal)clamped, (decimal)min, (decimal)max))
            {
                GripDisplay = GripShape.Label,
                RailDisplay = SliderRailDisplay.Simple,
                BackColour = Colors.Transparent,
                GripColour = Colors.Crimson,
                Format = format,
                Bounds = bounds
            };
        }

        /// <summary>Opens the colour picker beside <paramref name="swatch"/> and reports each change to <paramref name="set"/>.</summary>
        /// <remarks>
        /// The picker starts from <see cref="UI.ColourPicker.ColourPicker.MostRecentPalette"/> and
        /// <see cref="UI.ColourPicker.ColourPicker.MostRecentDiscrete"/>. The card is held open
        /// while the picker is shown.
        /// </remarks>
        protected void PickColour(Colour initial, RectangleF swatch, Action<Colour> set)
        {
            var picker = new UI.ColourPicker.ColourPickerControl(initial, UI.ColourPicker.PickerLayout.Maximum, initial.Space,
                UI.ColourPicker.ColourPicker.MostRecentPalette, UI.ColourPicker.ColourPicker.MostRecentDiscrete);

            // SourceBox is in screen coordinates, so the picker opens next to the swatch wherever
            // the card has been dragged.
            var form = new TransientForm(picker, "Colour Picker") { Topmost = true, SourceBox = Map(swatch, CoordinateSystem.Control, CoordinateSystem.Screen) };

            // Spatial and implied changes both apply straight to the skin through Edit. Each step
            // of a drag in the picker is therefore live on the canvas.
            picker.Picker.SpatialColourChanged += (_, e) => Edit(() => set(e.Owner.CurrentColour));
            picker.Picker.ImpliedColourChanged += (_, e) => Edit(() => set(e.Owner.CurrentColour));
            picker.Picker.ColourAccepted += (_, __) => form.Close();
            form.Closed += (_, __) =>
            {
                _holdOpen = false;
                // Focus returns to the card after the picker closes, unless the card itself was
                // closed meanwhile. _holdOpen is already false by then, so a later loss of focus
                // closes the card again.
                if (!_closed && _form != null) _form.Focus();
            };

            // Set before Show, because showing the picker takes focus from the card and raises
            // LostFocus.
            _holdOpen = true;
            form.Show();
        }

        #endregion

        #region drawing

        /// <summary>Background of a region.</summary>
        protected static Color RegionFill { get { return Color.Blend(SystemColors.Control, SystemColors.ControlText.WithA(0.07f)); } }

        /// <summary>Background of a cell, slightly stronger than its region.</summary>
        protected static Color CellFill { get { return Color.Blend(SystemColors.Control, SystemColors.ControlText.WithA(0.16f)); } }

        protected static Color Ink { get { return SystemColors.ControlText; } }
        protected static Color InkText { get { return SystemColors.Control; } }
        protected static Color FaintInk { get { return Color.Blend(SystemColors.Control, SystemColors.ControlText.WithA(0.55f)); } }
        protected static Color Accent { get { return SystemColors.Highlight; } }
        protected static Color Link { get { return SystemColors.LinkText; } }

        protected static void FillRegion(Graphics g, RectangleF region, Color colour)
        {
            using (var path = GraphicsPath.GetRoundRect(region, RegionRadius))
            {
                g.FillPath(colour, path);
            }
        }

        /// <summary>
        /// Draws a colour swatch.
        /// </summary>
        /// <remarks>
        /// A translucent colour is drawn over a two-square checker so its transparency can be
        /// seen; an inherited colour gets a dashed white border.
        /// </remarks>
        protected static void DrawSwatch(Graphics g, RectangleF box, Color colour, bool inherited)
        {
            // A slightly lower threshold than 1 treats float rounding near full opacity as opaque,
            // so no checker is drawn.
            if (colour.A < 0.999f)
            {
                var half = 0.5f * box.Height;
                FillRegion(g, box, SystemColors.Control);
                var paper = Color.Blend(SystemColors.Control, SystemColors.ControlText.WithA(0.25f));
                // Two squares on opposite quarters, inset 3 pixels, are enough to show the
                // colour's translucency against the background.
                g.FillRectangle(paper, new RectangleF(box.Left + 3, box.Top + 3, half - 3, half - 3));
                g.FillRectangle(paper, new RectangleF(box.Left + half, box.Top + half, box.Width - half - 3, half - 3));
            }

            FillRegion(g, box, colour);

            if (inherited)
            {
                // The border is inset 1.5 pixels and its radius reduced to match, so the dashed
                // line stays inside the swatch's rounded outline.
                using (var border = new Pen(Colors.White.WithA(0.9f), 1) { DashStyle = DashStyles.Dash })
                using (var path = GraphicsPath.GetRoundRect(new RectangleF(box.X + 1.5f, box.Y + 1.5f, box.Width - 3, box.Height - 3), RegionRadius - 1.5f))
                {
                    g.DrawPath(border, path);
                }
            }
        }

        #endregion

        #region drags

        /// <summary>
        /// Moves the card's window when it is dragged by a part that holds no control.
        /// </summary>
        private sealed class DragResponder : Responses, IResponsive
        {
            private readonly Card _card;
            private Point _formOrigin;
            private PointF _mouseOrigin;

            public DragResponder(Card card) : base(CoordinateSystem.Control)
            {
                _card = card;
                // Only points where IsInactive is true start a drag, so clicks on sliders and
                // swatches reach their own controls.
                RegionFilter = point => _card.IsInactive(point);
            }

            public Responses Responder { get { return this; } }

            public override Response MouseDown(ResponseMouseArgs e)
            {
                if (e.Buttons != MouseButtons.Primary || _card._form == null) return Response.Ignored;
                _formOrigin = _card._form.Location;
                // Screen mouse position is used, not e's control coordinates. The control moves
                // with the window during the drag, which would skew the offset.
                _mouseOrigin = Mouse.Position;
                return Response.Capture;
            }

            public override Response MouseDrag(ResponseMouseArgs e)
            {
                if (_card._form == null) return Response.Ignored;
                var position = Mouse.Position;
                // The new location is the original form location plus the mouse's total screen
                // movement since MouseDown. Because it is never computed incrementally, no
                // rounding builds up over the drag.
                _card._form.Location = new Point(
                    (int)(_formOrigin.X + position.X - _mouseOrigin.X),
                    (int)(_formOrigin.Y + position.Y - _mouseOrigin.Y));
                return Response.Handled;
            }

            public override Response MouseUp(ResponseMouseArgs e)
            {
                return Response.Release;
            }
        }

        #endregion

        #region editing

        /// <summary>Applies a value edit and shows it. The card is already correct; the canvas only needs repainting.</summary>
        protected void Edit(Action edit)
        {
            try
            {
                // Only ArgumentException is caught. Any other exception propagates, and the canvas
                // is not notified.
                edit();
            }
            catch (ArgumentException exception)
            {
                // A rejected edit is logged as a warning with the reason it was declined.
                Diagnostics.Logger.Add(Diagnostics.Level.Warning, exception.Message);
            }
            // The canvas is notified and the card repainted even after a rejected edit.
            Canvas.NotifyEdited();
            Invalidate();
        }

        /// <summary>
        /// Applies an edit that changes the structure of the card's own controls.
        /// </summary>
        /// <remarks>
        /// The spec is changed and the canvas notified at once; the card's controls are rebuilt
        /// asynchronously, once the gesture that triggered this has finished, unless the card has
        /// been closed in the meantime.
        /// </remarks>
        protected void Restructure(Action edit)
        {
            // Set before the edit, so any repaint triggered by it already knows the controls are
            // out of date.
            Stale = true;
            Edit(edit);
            // The rebuild is deferred so that the controls handling the current gesture are not
            // replaced while still in use.
            Application.Instance.AsyncInvoke(() =>
            {
                if (_closed) return;
                Rebuild();
                Stale = false;
                Invalidate();
            });
        }

        #endregion
    }
}
