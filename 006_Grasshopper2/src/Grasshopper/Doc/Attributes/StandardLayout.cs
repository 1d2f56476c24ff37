/*
 * Shared layout constants in canvas units and helpers for object attributes. Two stacking routines
 * place rectangles along a horizontal axis from a boundary, and DrawModifierIcons lays out a row
 * of small icons that fade into solid dots as the zoom drops below the standard threshold.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Doc.Attributes;

    public static class StandardLayout
    {
        public const int IconSize = 24;
        public const int IconPadding = 2;

        public const int NamePadding = 4;

        public const int ParameterMinWidth = 60;
        /// <summary>
        /// 60 / 3 = 20, which also sets PinFloatingHeight; LargeObjectWidth is 240.
        /// </summary>
        public const int ParameterMinHeight = ParameterMinWidth / 3;

        public const int PinFloatingHeight = ParameterMinHeight;
        public const int PinAttachedHeight = 20;

        public const int GroupPadding = 14;

        public const int GroupNameBar = 18;

        public const int SpecialButtonWidth = 14;

        public const int ModsSize = 14;
        public const int ModsPadding = 4;
        public const int ModsSpacing = 2;

        public const int LargeObjectWidth = 4*ParameterMinWidth;
        public const int LargeObjectHeight = 120;

        /// <summary>
        /// Each element is centred vertically on axis and placed right of boundary. The gap is the
        /// larger of the previous element's interval2 and this element's interval1, so adjacent
        /// spacings overlap rather than add. Elements with width ≤ 0 become zero-width rectangles
        /// at the current boundary and change neither the boundary nor the pending gap. Example:
        /// boundary 0, axis 10, elements (2, 10×6, 4) then (3, 5×6, 1): the first spans x 2–12, y
        /// 7–13; the second starts at 12 + max(4, 3) = 16 and spans 16–21.
        /// </summary>
        public static RectangleF[] LeftToRightStack(float axis, float boundary, params (float interval1, SizeF size, float interval2)[] elements)
        {
            var rectangles = new RectangleF[elements.Length];
            float previous = 0f;
            for (var i = 0; i < elements.Length; i++)
            {
                var width = elements[i].size.Width;
                var height = elements[i].size.Height;
                if (width <= 0)
                {
                    rectangles[i] = RectangleF.FromSides(boundary, axis - 0.5f * height, boundary, axis + 0.5f * height);
                }
                else
                {
                    var left = boundary + Maths.Max(previous, elements[i].interval1);
                    rectangles[i] = RectangleF.FromSides(left, axis - 0.5f * height, left + width, axis + 0.5f * height);
                    boundary = rectangles[i].Right;
                    previous = elements[i].interval2;
                }
            }

            return rectangles;
        }

        /// <summary>
        /// Mirrors LeftToRightStack moving leftward. interval2 is still the gap on an element's
        /// right and interval1 the gap on its left.
        /// </summary>
        public static RectangleF[] RightToLeftStack(float axis, float boundary, params (float interval1, SizeF size, float interval2)[] elements)
        {
            var rectangles = new RectangleF[elements.Length];
            float previous = 0f;
            for (var i = 0; i < elements.Length; i++)
            {
                var width = elements[i].size.Width;
                var height = elements[i].size.Height;
                if (width <= 0)
                {
                    rectangles[i] = RectangleF.FromSides(boundary, axis - 0.5f * height, boundary, axis + 0.5f * height);
                }
                else
                {
                    var left = boundary - Maths.Max(previous, elements[i].interval2);
                    rectangles[i] = RectangleF.FromSides(left - width, axis - 0.5f * height, left, axis + 0.5f * height);
                    boundary = rectangles[i].Left;
                    previous = elements[i].interval1;
                }
            }

            return rectangles;
        }
        

        /// <summary>
        /// Returns null when bounds are empty or there are no icons. Otherwise it returns one slot
        /// per icon, starting at the top-left corner (or top-right when not leftToRight) and
        /// stepping 16 units. The returned slots are the same whether icons, dots or both were
        /// drawn.
        /// </summary>
        public static RectangleF[]? DrawModifierIcons(Context context, ModeIcon[]? icons, Color background, RectangleF bounds, bool leftToRight)
        {
            if (bounds.IsEmpty)
            {
                return null;
            }

            if (icons.IsNullOrEmpty())
            {
                return null;
            }

            // Item mods are 14 x 14 pixels, 2 pixels apart.
            var size = 14; // 14 pixels
            var context2 = new IconContext(context, RectangleF.Empty, background);
            RectangleF iconBounds;
            float dx;
            if (leftToRight)
            {
                iconBounds = new RectangleF(bounds.Left, bounds.Top, size, size);
                dx = size + 2;
            }
            else
            {
                iconBounds = new RectangleF(bounds.Right - size, bounds.Top, size, size);
                dx = -(size + 2);
            }

            // Without a control the factor is 1 or 0 depending on the zoom threshold; a control
            // supplies an animated value between them.
            var zoom = context.Zoom >= Settings.ZoomThresholdStandard ? 1f : 0f;
            if (context.Control is not null)
            {
                zoom = context.Control.AnimatedZoomFactor(ZoomThreshold.Standard);
            }

            var springBounds = new RectangleF[icons.Length];
            var b2 = iconBounds;

            for (var i = 0; i < icons.Length; i++)
            {
                springBounds[i] = b2;
                b2 = b2.Move(dx, 0);
            }

            // Icons appear once the factor exceeds 0.01. Below 1, they are overlaid by foreground
            // discs with alpha 1 − factor, so at factor 0 only opaque dots remain and in between
            // the two blend.
            if (zoom > 0.01f)
            {
                for (var i = 0; i < icons.Length; i++)
                {
                    // context2 keeps the last slot after the loop and is also used to resolve the
                    // foreground colour below.
                    context2 = context2.Modify(springBounds[i]);
                    icons[i].Icon.Draw(context2);
                }
            }

            if (zoom < 1)
            {
                // Draw a circle that becomes gradually opaque.
                var foreground = context2.ResolveSpecialColour(SpecialColour.Foreground);
                foreground = foreground.WithA(1 - zoom);
                for (var i = 0; i < icons.Length; i++)
                {
                    context.Graphics.FillEllipse(foreground, springBounds[i].AdjustSides(-2));
                }
            }

            return springBounds;
        }
    }
