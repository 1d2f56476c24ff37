/*
 * Shows a number as a slider inside a toolbar, forwarding mouse and key input to the slider's
 * responder and drawing its track and grips. Each change to the slider value raises StateChanged,
 * and any constructor callback, with the average of the slider's values, then asks the bar to
 * redraw. Layout copies the item's bounds onto the slider, and both drawing paths call
 * PerformLayout before reading grip positions. Pointer events set hover and focus, which decide
 * whether the outline is faded and whether the minimum and maximum labels appear.
 */
using System;
using Eto.Forms;

using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Tooltip;

using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Toolbar
{
    /// <summary>
    /// Simple slider item used to configure data related to the number datatype.
    /// </summary>
    public sealed class NumberSlider : BarItem
    {
        #region Members
        /// <summary>
        /// The payload is the average of all slider values, not one grip's value: a single grip at
        /// 7 reports 7, and grips at 2 and 4 report 3.
        /// </summary>
        public event EventHandler<decimal> StateChanged;

        void OnStateChanged()
        {
            // Subscribers are notified first, then the owning bar is invalidated; Bar may be null,
            // which the null-conditional allows.
            StateChanged?.Invoke(this, Slider.Values.Average);
            Bar?.Invalidate();
        }
        public NumberSlider(Nomen nomen, UiNumber number, Action<decimal> callback = null)
            : base(null, nomen)
        {
            Slider = new Slider.Slider(number);
            Slider.SliderValueChanged += (_, __) => OnStateChanged();
            // The width is at least 96 units with no practical upper limit.
            SetSizeLimits(96, int.MaxValue);

            // The callback is attached as an ordinary subscriber, so it gets the same averaged
            // value as other listeners.
            if (callback != null)
                StateChanged += (_, e) => callback?.Invoke(e);
        }

        public Slider.Slider Slider { get; }
        #endregion

        public override Response MouseDown(MouseEventArgs e)
        {
            // Only a primary press inside the bounds sets hover and focus, but the press is
            // forwarded to the slider whatever the button or position.
            if (e.Buttons == MouseButtons.Primary && Bounds.Contains(e.Location))
                SetHoverFocus(true, true);
            return Slider.Responder.MouseDown(new ResponseMouseArgs(e, null));
        }

        public override Response MouseMove(MouseEventArgs e)
        {
            // Hover follows the pointer while focus keeps its current value.
            SetHoverFocus(Bounds.Contains(e.Location), Focus);

            var args = new ResponseMouseArgs(e, null);
            // A move with any button held counts as a drag; a move with no button only gives hover
            // feedback and reports Ignored.
            if (e.Buttons != MouseButtons.None)
                return Slider.Responder.MouseDrag(args);

            Slider.Responder.MouseOver(args);
            return Response.Ignored;
        }

        public override Response MouseUp(MouseEventArgs e)
        {
            // Only a primary release clears focus; every release is still forwarded to the slider.
            if (e.Buttons == MouseButtons.Primary)
                SetHoverFocus(Bounds.Contains(e.Location), false);
            return Slider.Responder.MouseUp(new ResponseMouseArgs(e, null));
        }

        public override Response MouseLeave(MouseEventArgs e)
        {
            SetHoverFocus(false, Focus);
            return base.MouseLeave(e);
        }

        public override Response KeyDown(KeyEventArgs e)
        {
            return Slider.Responder.KeyDown(e);
        }
        public override Response KeyUp(KeyEventArgs e)
        {
            return Slider.Responder.KeyUp(e);
        }

        public override bool ShowTooltipAt(global::Eto.Drawing.PointF location)
        {
            // Outside the bounds this returns false and shows nothing.
            if (Bounds.Contains(location))
            {
                var strings = new[]
                {
                    new LazyStrings("Value:", Slider.Values.Average.ToString()),
                    new LazyStrings("Minimum:", Slider.Limits.Lower.ToString()),
                    new LazyStrings("Maximum:", Slider.Limits.Upper.ToString()),
                    new LazyStrings("Decimals:", Slider.Limits.Decimals.ToString()),
                };
                Frame.Show(Icon, Nomen.Name, Nomen.Info, strings);
                return true;
            }
            return false;
        }
        public override bool AdjacentOnLeftSide => false;
        public override bool AdjacentOnRightSide => false;

        #region Drawing
        /// <inheritdoc/>
        protected override void Layout() => Slider.Bounds = Bounds;
        /// <inheritdoc/>
        protected override void DrawNormal(Eto.Drawing.Context context)
        {
            // Layout must run before Slider.Layout.Grips is read, so the grip bounds match the
            // current item bounds.
            Slider.PerformLayout();

            Color controlText = SystemColors.ControlText,
                  controlBorder = SystemColors.ControlText;
            // When neither hovered nor focused, the outline is drawn at 20% alpha; the border
            // colour for the grips stays at full strength.
            if (!Hover && !Focus)
                controlText = controlText.WithA(0.2f);

            using (var segment = Bounds.ToRoundedRectangle(Bar.Style.Radius))
            {
                if (Hover || Focus)
                {
                    // Draw minimum and maximum text in a faded manner if hovering over the slider.
                    // We check both hover and focus, because pressing down will reset hover.
                    var fade = SystemColors.ControlText.WithA(0.2f);

                    var min = Slider.FormatValue(Slider.Limits.Lower);
                    var max = Slider.FormatValue(Slider.Limits.Upper);
                    context.Graphics.DrawAnchoredText(Slider.Font, fade, min, TextAnchor.CentreLeft, Bounds.MiddleLeft.Move(2, 0));
                    context.Graphics.DrawAnchoredText(Slider.Font, fade, max, TextAnchor.CentreRight, Bounds.MiddleRight.Move(-2, 0));
                }

                context.Graphics.DrawPath(controlText, segment);
            }

            foreach (var grip in Slider.Layout.Grips)
            {
                // Trick to fade the fill and text colours so they aren't so plain.
                var alpha = 1.0f / Slider.Layout.Grips.Count;

                // OnColour, when set, replaces the system highlight for the grip fill.
                var gripText = (OnColour ?? SystemColors.Highlight);
                var gripLabel = Slider.FormatValue(grip.Value);

                using (var inner = grip.Bounds.ToRoundedRectangle(Bar.Style.Radius))
                {
                    context.Graphics.FillPath(gripText.WithA(alpha), inner);
                    context.Graphics.DrawCenteredText(grip.Bounds.Center, Slider.Font, gripText.Contrast(0.8f).WithA(alpha), gripLabel);
                    context.Graphics.DrawPath(controlBorder.WithA(alpha), inner);
                }
            }
        }
        /// <inheritdoc/>
        protected override void DrawHover(Eto.Drawing.Context context) => DrawNormal(context);
        /// <inheritdoc/>
        protected override void DrawFocus(Eto.Drawing.Context context) => DrawNormal(context);
        /// <inheritdoc/>
        protected override void DrawDisabled(Eto.Drawing.Context context)
        {
            Slider.PerformLayout();

            using (var segment = Bounds.ToRoundedRectangle(Bar.Style.Radius))
                context.Graphics.DrawPath(SystemColors.ControlText.WithA(0.1f), segment);

            foreach (var grip in Slider.Layout.Grips)
            {
                // Trick to fade the fill and text colours so they aren't so plain.
                var alpha = 1.0f / Slider.Layout.Grips.Count;

                // Disabled grips blend the text colour 60% toward the window background for the
                // fill and 30% for the label and outline, then apply the per-grip alpha.
                var gripFill = SystemColors.ControlText.MoveTo(OsColours.WindowBackground, 0.6f).WithA(alpha);
                var gripText = SystemColors.ControlText.MoveTo(OsColours.WindowBackground, 0.3f).WithA(alpha);
                var gripLabel = Slider.FormatValue(grip.Value);

                using (var inner = grip.Bounds.ToRoundedRectangle(Bar.Style.Radius))
                {
                    context.Graphics.FillPath(gripFill, inner);
                    context.Graphics.DrawCenteredText(grip.Bounds.Center, Slider.Font, gripText, gripLabel);
                    context.Graphics.DrawPath(gripText, inner);
                }
            }
        }
        #endregion
    }
}
