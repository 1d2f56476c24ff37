using System;
using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Toolbar
{
    /// <summary>
    /// A simple button that can exist within a toolbar stack.
    /// </summary>
    public sealed class PushButton : BarItem
    {
        #region Members
        /// <summary>
        /// Occurs when this push button is activated by either the mouse or keyboard.
        /// This it the primary method that you should subscribe to in your plugin.
        /// </summary>
        public event EventHandler ButtonPressed;
        /// <summary>
        /// The button is at least 24 units wide and defaults to icon-only display.
        /// </summary>
        public PushButton(IIcon icon, Nomen nomen, Action callback = null) :
            base(icon, nomen)
        {
            SetSizeLimits(24, StandardMaximum);
            Style = IconTextStyle.Icon;

            if (callback != null)
                ButtonPressed += (_, __) => callback?.Invoke();
        }

        /// <summary>
        /// Force trigger the button, which will activate the callback of this push button.
        /// </summary>
        public void Trigger()
        {
            // Any handler exception propagates to the caller, whether the trigger came from the
            // mouse, keyboard or code.
            ButtonPressed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the associated panel should close when this push button is activated.
        /// </summary>
        public bool CloseOnActivate { get; set; }

        /// <summary>
        /// Gets or sets the default display behaviour for the button.
        /// </summary>
        public IconTextStyle Style { get; set; }
        #endregion

        #region Flex Interface
        /// <inheritdoc/>
        public override Response MouseDown(MouseEventArgs e)
        {
            // A disabled button still handles the press so it does not reach items beneath it, but
            // captures nothing.
            if (!IsEnabled())
                return Response.Handled;

            // The mouse is captured so the matching release comes back here even outside the
            // bounds.
            SetHoverFocus(true, true);
            return Response.Capture;
        }

        /// <inheritdoc/>
        public override Response MouseMove(MouseEventArgs e)
        {
            if (!IsEnabled())
                return Response.Ignored;

            SetHoverFocus(Bounds.Contains(e.Location), Focus);
            return Response.Handled;
        }

        /// <inheritdoc/>
        public override Response MouseUp(MouseEventArgs e)
        {
            if (IsEnabled() && e.Buttons == MouseButtons.Primary)
            {
                // The button only fires if the release happens inside its bounds, so dragging off
                // cancels the press.
                SetHoverFocus(Bounds.Contains(e.Location), false);
                if (Hover)
                    Trigger();

                return Response.Release;
            }
            // Releases of other buttons, or on a disabled button, end the press without firing.
            SetHoverFocus(IsEnabled() && Bounds.Contains(e.Location), false);
            return Response.Release;
        }

        public override Response MouseLeave(MouseEventArgs e)
        {
            SetHoverFocus(false, Focus);
            return Response.Handled;
        }
        internal override bool KeyActivate()
        {
            if (!IsEnabled())
                return false;

            Trigger();
            return true;
        }

        public override bool ShowTooltipAt(global::Eto.Drawing.PointF location)
        {
            // Without a bar or tooltip details nothing is shown, yet the event is still consumed.
            var details = Bar?.OnTooltipDetails(this);
            if (details != null)
            {
                if (!details.Strings.IsNullOrEmpty())
                    Frame.Show(Icon, Nomen.Name, Nomen.Info, details.Strings);
                else if (details.Painter != null)
                    Frame.Show(Icon, Nomen.Name, Nomen.Info, details.Painter, details.PainterSize);
                else
                    Frame.Show(Icon, Nomen.Name, Nomen.Info);
            }
            return true; // Consume event regardless, as the cursor is actually over the button.
        }

        public override bool AdjacentOnLeftSide => true;
        public override bool AdjacentOnRightSide => true;
        #endregion

        #region Drawing API
        private void ColoursNormal(Eto.Drawing.Context context, out Color back, out Color fore)
        {
            back = OffColour ?? context.BackColour;
            // Moving the text colour 30% towards the background leaves it at 70% strength.
            fore = SystemColors.ControlText.MoveTo(back, 0.3f); // 70% fg
        }

        private void ColoursHover(Eto.Drawing.Context context, out Color back, out Color fore)
        {
            back = OffColour ?? context.BackColour;
            // Hover blends the background halfway towards OnColour, or the platform hover fill
            // without one.
            back = back.MoveTo(OnColour ?? context.Graphics.HoverFill(), 0.5f);
            fore = SystemColors.ControlText.MoveTo(back, 0.3f); // 70% fg
        }

        private void ColoursActive(Eto.Drawing.Context context, out Color back, out Color fore)
        {
            // With OnColour set, the pressed look fills with it and uses full-strength text;
            // otherwise it uses the platform focus colours.
            if (OnColour.HasValue)
            {
                back = OnColour.Value;
                fore = SystemColors.ControlText;
            }
            else
            {
                back = context.Graphics.FocusEdge();
                fore = context.Graphics.FocusFill();
            }
        }
        /// <inheritdoc/>
        protected override void DrawNormal(Eto.Drawing.Context context)
        {
            ColoursNormal(context, out var back, out var fore);
            DrawInternal(context, back, fore);
        }
        /// <inheritdoc/>
        protected override void DrawHover(Eto.Drawing.Context context)
        {
            ColoursHover(context, out var back, out var fore);
            DrawInternal(context, back, fore);
        }
        /// <inheritdoc/>
        protected override void DrawFocus(Eto.Drawing.Context context)
        {
            ColoursActive(context, out var back, out var fore);
            DrawInternal(context, back, fore);
        }
        /// <inheritdoc/>
        protected override void DrawDisabled(Eto.Drawing.Context context)
        {
            var back = context.BackColour;
            var fore = SystemColors.ControlText.MoveTo(context.BackColour, 0.8f); // 30% fg
            DrawInternal(context, back, fore);
        }
        private void DrawInternal(Eto.Drawing.Context context, Color back, Color fore)
        {
            using (var outline = CreateOutline())
            {
                context.Graphics.FillPath(back, outline);
                context.Graphics.DrawPath(fore, outline);
            }

            DrawIconAndText(context, Style, Nomen.Name, back);
        }
        #endregion
    }
}
