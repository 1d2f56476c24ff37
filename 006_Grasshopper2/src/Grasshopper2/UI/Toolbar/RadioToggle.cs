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
    /// A specialized toggle-button that can depending on the <see cref="ToolbarSection"/> run on
    /// a toggle behaviour, or a radio behaviour.
    /// </summary>
    public sealed class RadioToggle : BarItem
    {

        #region Members

        bool _state;

        public event EventHandler<bool> StateChanged;

        void OnStateChanged()
        {
            StateChanged?.Invoke(this, State);
            Bar?.Invalidate();
        }

        public RadioToggle(IIcon icon, Nomen nomen, bool state, Action<bool> callback = null) :
            base(icon, nomen)
        {
            // State is set through the setter, so a true initial state already raises
            // StateChanged, before the callback below is attached.
            State = state;
            Style = IconTextStyle.Icon;
            OnText = nomen.Name;
            OffText = nomen.Name;
            SetSizeLimits(24, StandardMaximum);

            if (callback != null)
                StateChanged += (_, e) => callback(e);
        }

        /// <summary>
        /// Gets all the toggles that resides in the same section as this toggle.
        /// If no other values exist in the same section, this property returns <c>null</c>.
        /// Note, the returned array can also return this value.
        /// </summary>
        public RadioToggle[] RadioGroup => FindGroupBySection<RadioToggle>();


        /// <summary>
        /// Gets or sets a value indicating whether this toggle may be switched off while in a group with other toggles.
        /// </summary>
        public bool Optional { get; set; }

        /// <summary>
        /// Gets or sets the text used to describe what happens when the toggle is <c>true</c>.
        /// </summary>
        public string OnText { get; set; }

        /// <summary>
        /// Gets or sets the text used to describe what happens when the toggle is <c>false</c>.
        /// </summary>
        public string OffText { get; set; }

        /// <summary>
        /// Gets or sets the default display behaviour for the button.
        /// </summary>
        public IconTextStyle Style { get; set; }

        /// <summary>
        /// Access the state of this toggle. You can use <see cref="Toggle"/> to automatically
        /// swap the state while adhearing to radio toggle rules.
        /// </summary>
        public bool State
        {
            get => _state;
            private set
            {
                // Setting the same value raises no event and causes no repaint.
                if (_state == value)
                    return;
                _state = value;
                OnStateChanged();
            }
        }
        #endregion

        #region Public API
        /// <summary>
        /// SetState skips the radio rules entirely, so it can leave several toggles of a group on
        /// or all of them off.
        /// </summary>
        public void SetState(bool state)
        {
            if (State != state)
                State = state;
        }
        public void Toggle()
        {
            var group = RadioGroup;
            // Alone in its section, or with no section, the toggle simply flips.
            if (group.IsNullOrEmpty() || group.Length == 1)
                State = !State;
            else
            {
                // In a group an optional toggle that is on may turn itself off; any other
                // activation turns every sibling off and this one on, so a non-optional on toggle
                // stays on.
                if (State && Optional)
                    State = false;
                else
                {
                    foreach (var grp in RadioGroup)
                    {
                        if (grp == this) continue;
                        // Each sibling that actually changes raises its own StateChanged before
                        // this toggle's own event fires.
                        grp.State = false;
                    }
                    State = true;
                }
            }
        }
        #endregion

        #region Interaction API
        /// <summary>
        /// Mirrors Toggle: in a group, a non-optional toggle that is already on cannot change, so
        /// keyboard selection skips it.
        /// </summary>
        bool CanChangeState
        {
            get
            {
                var group = RadioGroup;
                var radio = group.IsNullOrEmpty() || group.Length == 1;
                if (radio)
                    return true; // If we're the only toggle in the group, we're always able to change our state.

                // If we aren't alone in the group, then the state can be changed, if we're turning it off, or, if we're optional.
                return !State || Optional;
            }
        }

        /// <inheritdoc/>
        internal override bool CanKeySelect => base.CanKeySelect && CanChangeState;
        /// <inheritdoc/>
        internal override bool KeyActivate()
        {
            if (!IsEnabled())
                return false;

            Toggle();
            return true;
        }
        #endregion

        #region Flex Interface
        /// <inheritdoc/>
        public override Response MouseDown(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                var mouseover = Bounds.Contains(e.Location);
                SetHoverFocus(mouseover, mouseover);
                // A primary press inside captures the mouse; outside it clears hover and focus but
                // takes no capture.
                return mouseover ? Response.Capture : Response.Handled;
            }

            return Response.Ignored;
        }

        /// <inheritdoc/>
        public override Response MouseMove(MouseEventArgs e)
        {
            SetHoverFocus(Bounds.Contains(e.Location), Focus);
            return Response.Handled;
        }

        /// <inheritdoc/>
        public override Response MouseUp(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                // The toggle only switches when released inside its bounds.
                SetHoverFocus(Bounds.Contains(e.Location), false);
                if (Hover)
                    Toggle();

                return Response.Release;
            }
            // Non-primary releases are still marked handled, unlike PushButton.
            return Response.Handled;
        }

        public override Response MouseLeave(MouseEventArgs e)
        {
            SetHoverFocus(false, Focus);

            return Response.Handled;
        }

        public override bool ShowTooltipAt(global::Eto.Drawing.PointF location)
        {
            var icon = Icon;
            // With no icon but an off colour, the tooltip uses a colour swatch of OnColour,
            // falling back to a fixed colour.
            if (icon is null && OffColour.HasValue)
                icon = StandardIcons.ColourSwatch(OnColour ?? OpenColor.Pink8);

            var details = Bar?.OnTooltipDetails(this);
            if (details != null)
            {
                if (!details.Strings.IsNullOrEmpty())
                    Frame.Show(icon, Nomen.Name, Nomen.Info, details.Strings);
                else if (details.Painter != null)
                    Frame.Show(icon, Nomen.Name, Nomen.Info, details.Painter, details.PainterSize);
                else
                    Frame.Show(icon, Nomen.Name, Nomen.Info);
            }
            return true; // Consume event regardless, as the cursor is actually over the button.
        }

        public override bool AdjacentOnLeftSide => true;
        public override bool AdjacentOnRightSide => true;
        #endregion

        #region Drawing API
        private void ColoursNormal(Eto.Drawing.Context context, out Color back, out Color fore)
        {
            if (State)
                back = OnColour ?? context.Graphics.FocusFill();
            else
                back = OffColour ?? context.BackColour;
            fore = SystemColors.ControlText.MoveTo(back, 0.3f); // 70% fg
        }

        /// <summary>
        /// A swatch has no icon or text and identical on and off colours, so the colour alone is
        /// its whole look.
        /// </summary>
        bool IsSwatch =>
            Icon is null &&
            string.IsNullOrWhiteSpace(State ? OnText : OffText) &&
            OnColour.HasValue && OffColour.HasValue && OnColour.Value.Equals(OffColour.Value);
        private void ColoursHover(Eto.Drawing.Context context, out Color back, out Color fore)
        {
            // Swatches keep their normal colours on hover so the shown colour is not distorted.
            if (IsSwatch)
            {
                ColoursNormal(context, out back, out fore);
                return;
            }

            if (State)
            {
                back = OnColour ?? context.Graphics.FocusFill();
                // An on toggle gets a contrast shift when hovered rather than a blend, since its
                // fill is already strong.
                back = back.Contrast(0.2f);
            }
            else
            {
                back = OffColour ?? context.BackColour;
                back = back.MoveTo(context.Graphics.HoverFill(), 0.5f);
            }
            fore = SystemColors.ControlText.MoveTo(back, 0.3f); // 70% fg
        }

        private void ColoursActive(Eto.Drawing.Context context, out Color back, out Color fore)
        {
            if (State)
                back = OnColour ?? context.Graphics.FocusFill();
            else
                back = OffColour ?? context.BackColour;
            fore = SystemColors.ControlText.MoveTo(back, 0.3f); // 70% fg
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

            // The state must show somehow, so a dot is drawn when neither icon nor text is drawn.
            DrawIconTextOrDot(context, back);
        }

        private void DrawIconTextOrDot(Eto.Drawing.Context context, Color back)
        {
            // If we visually differentiated by icon, text, don't draw dots..
            if (DrawIconAndText(context, Style, State ? OnText : OffText, back))
                return;

            // Otherwise if States are enabled, we have to differentiate them from eachother visually.
            // So, we will instead draw a dot at the center. A strong dot indicates "on",
            // while a faint dot, only drawn when hovering, indicates "off".
            if (State)
            {
                using (var brush = new SolidBrush(back.Contrast(0.8f)))
                {
                    var circle = new Eto.Drawing.CircleF(Bounds.Center, 3f);
                    context.Graphics.FillCircle(brush, circle);
                }
            }
            else if (Hover)
            {
                using (var brush = new SolidBrush(back.Contrast(0.2f)))
                {
                    var circle = new Eto.Drawing.CircleF(Bounds.Center, 3f);
                    context.Graphics.FillCircle(brush, circle);
                }
            }
        }
        #endregion
    }
}
