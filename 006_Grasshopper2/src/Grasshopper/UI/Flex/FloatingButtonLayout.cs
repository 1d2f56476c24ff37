/*
 * Places each floating button of one control for a single draw pass. PerformLayout sizes every
 * button around the origin from its animated size. It then moves corner buttons into rows that
 * start at the rail corners and centres anchored buttons on their mapped anchor. Last, it sets
 * each button's occlusion target. The results are written back onto the buttons' bounds and
 * margins for the caller to draw, and a closing button that has shrunk to zero is switched to
 * Closed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper.Extensions;

namespace Grasshopper.UI.Flex
{
    /// <summary>
    /// Computes the floating button layout.
    /// </summary>
    internal sealed class FloatingButtonLayout
    {
        public const int ButtonThickness = 1;
        public const int ButtonSizeHalf = ButtonSize / 2;
        public const int ButtonSize = 24;
        public const int Growth = 2;

        /// <summary>
        /// Index order matters: when margins overlap, the button with the lower index wins.
        /// </summary>
        private readonly FloatingButton[] _buttons;

        public FloatingButtonLayout(IFlexControl control, RectangleF rail, FloatingButton[] buttons)
        {
            _buttons = buttons ?? throw new ArgumentNullException(nameof(buttons));

            Control = control ?? throw new ArgumentNullException(nameof(control));
            Rail = rail;
        }

        private RectangleF Rail { get; }
        private IFlexControl Control { get; }

        /// <summary>
        /// Yields the matching buttons in array order, so each corner row keeps the collection's
        /// order.
        /// </summary>
        private IEnumerable<FloatingButton> Buttons(FloatingPosition position)
        {
            for (var i = 0; i < _buttons.Length; i++)
            {
                if (_buttons[i].Position == position)
                    yield return _buttons[i];
            }
        }

        public void PerformLayout(ControlGraphics graphics)
        {
            if (_buttons.Length == 0)
                return;

            // Sizing must run first, because the later passes offset bounds that ComputeSizes
            // centred on the origin. Occlusion runs last so that it tests the final margins.
            ComputeSizes(graphics);
            PerformStackLayout();
            PerformAnchoredLayout();
            PerformOcclusionLogic();
        }

        private void ComputeSizes(ControlGraphics graphics)
        {
            foreach (var button in _buttons)
            {
                var buttonSize = Control.Animate(button.SizeUx);
                if (button.State == FloatingState.Closing)
                {
                    // An exact zero marks the end of the shrink animation. The State setter raises
                    // StateChanged, which lets the collection remove the button.
                    if (buttonSize.Equals(0f))
                        button.State = FloatingState.Closed;
                }

                // The height is one unit larger than the width. The rectangle stays on the origin
                // until a stack or anchored pass moves it.
                button.BoundsUx = RectangleF.FromCenter(new PointF(0, 0), new SizeF(buttonSize, buttonSize + 1));
                button.MarginUx = button.BoundsUx.AdjustSides(Growth);
            }
        }

        private void PerformStackLayout()
        {
            PerformStackLayoutTopLeft();
            PerformStackLayoutTopRight();
            PerformStackLayoutBottomLeft();
            PerformStackLayoutBottomRight();
        }

        private void PerformStackLayoutTopLeft()
        {
            var p = Rail.TopLeft;
            var r = new RectangleF(p, SizeF.Empty);
            // The row starts ButtonSizeHalf + 2, which is 14, left of the corner. If Growth widens
            // each side by 2, a full 24 button has a 28-wide margin, so its centre lands exactly
            // on the corner.
            p.X -= ButtonSizeHalf + 2;

            foreach (var button in Buttons(FloatingPosition.TopLeft))
            {
                button.PositionToRightOf(p);

                r.Union(button.MarginUx);
                // The next button's margin starts where this one's ends, so the row grows
                // rightwards with the margins touching.
                p.X = button.MarginUx.Right;
            }
        }

        private void PerformStackLayoutTopRight()
        {
            var p = Rail.TopRight;
            var r = new RectangleF(p, SizeF.Empty);
            // This mirrors the left rows: the first button is centred on the corner and later
            // buttons stack leftwards.
            p.X += ButtonSizeHalf + 2;

            foreach (var button in Buttons(FloatingPosition.TopRight)) {
                button.PositionToLeftOf(p);

                r.Union(button.MarginUx);
                p.X = button.MarginUx.Left;
            }
        }

        private void PerformStackLayoutBottomLeft()
        {
            var p = Rail.BottomLeft;
            var r = new RectangleF(p, SizeF.Empty);
            p.X -= ButtonSizeHalf + 2;

            foreach (var button in Buttons(FloatingPosition.BottomLeft))
            {
                button.PositionToRightOf(p);

                r.Union(button.MarginUx);
                p.X = button.MarginUx.Right;
            }
        }

        private void PerformStackLayoutBottomRight()
        {
            var p = Rail.BottomRight;
            var r = new RectangleF(p, SizeF.Empty);
            p.X += ButtonSizeHalf + 2;

            foreach (var button in Buttons(FloatingPosition.BottomRight))
            {
                button.PositionToLeftOf(p);

                r.Union(button.MarginUx);
                p.X = button.MarginUx.Left;
            }
        }

        private void PerformAnchoredLayout()
        {
            foreach (var button in Buttons(FloatingPosition.Anchored))
            {
                // Anchors are kept in content coordinates and are mapped again on every pass, so
                // anchored buttons follow any change in that mapping.
                var point = Control.Map(button.Anchor, CoordinateSystem.Content, CoordinateSystem.Control);
                var bounds = button.BoundsUx;
                bounds = RectangleF.FromCenter(point, bounds.Size);
                button.BoundsUx = bounds;
                button.MarginUx = bounds.AdjustSides(Growth);
            }
        }

        private void PerformOcclusionLogic()
        {
            // A slot is set to null once its button's occlusion target is decided, so later passes
            // skip it and never use it as an occluder.
            var stack = _buttons.Duplicate();

            // Any buttons that are in a finished state are immediately ruled out from
            // the occlusion logic.
            for (var i = 0; i < stack.Length; i++)
            {
                switch (stack[i].State)
                {
                    // Only Showing and Hiding buttons reach the tests below. All other buttons are
                    // set fully unoccluded and dropped.
                    case FloatingState.Normal:
                    case FloatingState.Hidden:
                    case FloatingState.Closing:
                    case FloatingState.Closed:
                        stack[i].OcclusionUx += 1;
                        stack[i] = null;
                        break;
                }
            }

            // All buttons outside the rail are immediately occluded.
            var inner = Rail.AdjustSides(1);
            for (var i = 0; i < stack.Length; i++)
            {
                if (stack[i] == null)
                    continue;

                // A button whose centre lies outside the rail (adjusted by one unit) gets
                // occlusion 0.
                if (!inner.Contains(stack[i].BoundsUx.Center, 0f))
                {
                    stack[i].OcclusionUx += 0;
                    stack[i] = null;
                }
                else if (i == 0)
                {
                    // Index 0 has no earlier button, and the overlap loops stop above 0, so it is
                    // made visible here.
                    stack[i].OcclusionUx += 1;
                }
            }

            // Anchored buttons are tested against every earlier surviving button of any position.
            for (var i = stack.Length - 1; i > 0; i--)
            {
                if (stack[i]?.Position != FloatingPosition.Anchored)
                    continue;

                var occluded = false;
                for (var j = 0; j < i; j++)
                {
                    if (stack[j] == null)
                        continue;

                    if (stack[j].MarginUx.Intersects(stack[i].MarginUx))
                    {
                        occluded = true;
                        break;
                    }
                }

                if (occluded)
                {
                    stack[i].OcclusionUx += 0;
                    stack[i] = null;
                }
                else
                    stack[i].OcclusionUx += 1;
            }

            // Corner buttons are tested only against earlier corner buttons, so an anchored button
            // never hides a corner button. For example, if only buttons 1 and 2 overlap, button 2
            // gets 0 and button 1 gets 1.
            for (var i = _buttons.Length - 1; i > 0; i--)
            {
                if (stack[i] == null || stack[i].Position == FloatingPosition.Anchored)
                    continue;

                var occluded = false;
                for (var j = 0; j < i; j++)
                {
                    if (stack[j] == null)
                        continue;

                    if (stack[j].Position == FloatingPosition.Anchored)
                        continue;

                    if (stack[j].MarginUx.Intersects(stack[i].MarginUx))
                    {
                        occluded = true;
                        break;
                    }
                }

                if (occluded)
                {
                    stack[i].OcclusionUx += 0;
                    stack[i] = null;
                }
                else 
                    stack[i].OcclusionUx += 1;
            }
        }
    }
}
