/*
 * Shows one colour family as a toolbar swatch that assigns that family to a scribble's text, code
 * or math content. A plain click or key activation assigns text, Shift assigns math, and Control
 * or Application assigns code. After each assignment, every bar in the swatch's bundle is
 * invalidated so they all redraw. When drawing, the swatch reads the scribble's three colour
 * settings to decide whether to use its on or off colour, and which letters to add to its caption.
 * A primary press inside captures the pointer, and activation happens only if the release is still
 * inside.
 */
using System;
using System.Linq;

using Grasshopper2.UI;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

using Rhino;

using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.SpecialObjects
{
    internal sealed class ScribbleColourSwatch : UI.Toolbar.BarItem
    {
        ScribbleObject _scribble;
        string _caption;

        public Eto.Drawing.OpenColor.Family Family { get; }

        /// <summary>
        /// Throws if scribble is null. The Flat family uses shades 8 and 4 as they are, while other
        /// families use shade 7 for on and a desaturated shade 3 for off.
        /// </summary>
        public ScribbleColourSwatch(ScribbleObject scribble, Eto.Drawing.OpenColor.Family family, string caption = null) : base(null, CreateNomen(family, caption))
        {
            _scribble = scribble ?? throw new ArgumentNullException(nameof(scribble));
            _caption = caption;
            Family = family;

            if (family == OpenColor.Family.Flat)
            {
                OnColour = OpenColor.Create(OpenColor.Family.Flat, 8);
                OffColour = OpenColor.Create(OpenColor.Family.Flat, 4);
            }
            else
            {
                OnColour = OpenColor.Create(family, 7);
                OffColour = OpenColor.Create(family, 3).Desaturate(0.42f, LuminanceMetric.YCbCrGammaAdjusted);
            }

            this.SetSizeLimits(24, StandardMaximum);
        }

        /// <summary>
        /// A null caption becomes the family name. The modifier word in the description depends on
        /// whether Rhino runs on macOS.
        /// </summary>
        static UI.Nomen CreateNomen(OpenColor.Family family, string caption)
        {
            caption ??= family.ToString();
            var modifier = global::Rhino.Runtime.HostUtils.RunningOnOSX ? "Command" : "Control";
            string description;

            if (family == OpenColor.Family.Flat)
                description = $"Draw the text using the standard canvas palette. " +
                    $"Shift+Click assigns the standard to Math content, " +
                    $"{modifier}+Click assigns the standard to Code content.";
            else
                description = $"Draw the text in {family}. " +
                    $"Shift+Click assigns {family} to Math content, " +
                    $"{modifier}+Click assigns {family} to Code content.";

            return new UI.Nomen
            (
                name: caption,
                info: description,
                chapter: "Colour",
                section: "Colour",
                slot: 0,
                rank: Rank.Normal,
                sortKey: null
            );
        }

        bool ForText => _scribble.TextColour == Family;
        bool ForCode => _scribble.CodeColour == Family;
        bool ForMath => _scribble.MathColour == Family;

        /// <summary>
        /// The swatch is active when any of the three content kinds currently uses its family.
        /// </summary>
        bool Active => ForText || ForCode || ForMath;

        string Letters
        {
            get
            {
                // Letters keep the order T, C, M: for example, if text and math use this family,
                // the result is "TM".
                var result = string.Empty;

                if (ForText) result += "T";
                if (ForCode) result += "C";
                if (ForMath) result += "M";

                return result;
            }
        }

        public override UI.Flex.Response MouseDown(MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary) return UI.Flex.Response.Ignored;

            var inside = Bounds.Contains(e.Location);
            SetHoverFocus(inside, inside);
            // Capturing on an inside press keeps MouseUp coming to this swatch even after the
            // pointer leaves. A press outside is handled without capture.
            return inside ? UI.Flex.Response.Capture : UI.Flex.Response.Handled;
        }

        public override UI.Flex.Response MouseMove(MouseEventArgs e)
        {
            // Hover follows the pointer while focus keeps its current value.
            SetHoverFocus(Bounds.Contains(e.Location), Focus);
            return UI.Flex.Response.Handled;
        }

        public override UI.Flex.Response MouseUp(MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary) return UI.Flex.Response.Handled;

            // Focus is cleared on release, and the swatch activates only if the pointer is still
            // over it, so dragging off before releasing cancels.
            SetHoverFocus(Bounds.Contains(e.Location), false);
            if (Hover) Activate(e.Modifiers);

            return UI.Flex.Response.Release;
        }

        public override UI.Flex.Response MouseLeave(MouseEventArgs e)
        {
            SetHoverFocus(false, Focus);
            return UI.Flex.Response.Handled;
        }

        internal override bool KeyActivate()
        {
            Activate(Keys.None);
            return true;
        }

        void Activate(Keys modifiers)
        {
            // Modifiers can combine: Control+Shift sets both code and math and leaves text false,
            // while Shift alone sets only math.
            var code = modifiers.HasFlag(Keys.Control) || modifiers.HasFlag(Keys.Application);
            var math = modifiers.HasFlag(Keys.Shift);
            var text = !code && !math;

            _scribble.AssignColour(Family, text, code, math);

            var bar = Bar;
            // Every bar in the bundle is invalidated because the assignment can change the letters
            // and active state of the other swatches too.
            if (bar is not null) foreach (UI.Toolbar.Bar bnd in bar.Bundle.Objects) bnd.Invalidate();
        }

        public override bool ShowTooltipAt(PointF location)
        {
            // Falls back to Pink8 when no on colour is set.
            UI.Tooltip.Frame.Show(UI.Icon.StandardIcons.ColourSwatch(OnColour ?? OpenColor.Pink8), this.Nomen.Name, this.Nomen.Info);
            return true;
        }

        public override bool AdjacentOnLeftSide => true;
        public override bool AdjacentOnRightSide => true;

        Color Background(Context context, bool hover)
        {
            // On hover, an active swatch gets a 0.2 contrast change, and an inactive one moves
            // halfway toward the hover fill. Focus draws like normal.
            var result = Active ? OnColour.Value : OffColour.Value;

            if (hover)
            {
                if (Active)
                    result = result.Contrast(0.2f);
                else
                    result = result.MoveTo(context.Graphics.HoverFill(), 0.5f, true);
            }

            return result;
        }

        protected override void DrawNormal(Context context) => DrawInternal(context, Background(context, false));
        protected override void DrawHover(Context context) => DrawInternal(context, Background(context, true));
        protected override void DrawFocus(Context context) => DrawInternal(context, Background(context, false));
        protected override void DrawDisabled(Context context) => DrawInternal(context, context.BackColour);

        void DrawInternal(Context context, Color back)
        {
            // The outline colour is the control text colour moved 30% toward the background.
            var fore = SystemColors.ControlText.MoveTo(back, 0.3f, true);

            using (var path = CreateOutline())
            {
                context.Graphics.FillPath(back, path);
                context.Graphics.DrawPath(fore, path);
            }

            var text = _caption ?? string.Empty;
            var letters = Letters;
            // For example, caption "Red" with letters "TC" gives "Red  TC", no caption gives just
            // "TC", and if both are empty nothing is drawn.
            if (letters.Length > 0) text = text.Length > 0 ? text + "  " + letters : letters;
            if (text.Length > 0) DrawText(context, Bounds, text, back);
        }
    }
}
