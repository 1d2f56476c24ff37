/*
 * Paints a strip with the logo at the left, an optional action button at the bottom-right, and a
 * status message at the bottom-left while the model is working. The button stands alone or sits
 * inside a prompt box, and it slides in from the right edge. Bindings on DoPrompt, IsWorking,
 * PromptActionText and StatusMessage only repaint. DoPrompt turning true also starts a fresh slide
 * tween and asks Animator to draw. OnPaint recomputes m_btn on every pass, and the mouse handlers
 * test against that last painted rectangle; a click runs InvokePromptAction.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet.Layers;
using RhinoGreet.Models;

namespace RhinoGreet.Controls
{
    internal class PanelPrompt : BaseDrawable
    {
        /// <summary>
        /// A fresh instance is made for each slide-in. OnPaint uses its NextStep value as the
        /// fraction of the box or button width that has moved in from the right edge.
        /// </summary>
        public class S : Tween1F_Once<float, LinearRange>
        {
            public S() : base(new LinearRange(500, 0, 1)) { }
        }
        /// <summary>
        /// Null when no slide is running; painting then uses 1, the fully placed position.
        /// </summary>
        protected S m_slide;
        /// <summary>
        /// The button rectangle from the last paint. It is empty when no button is shown, so hover
        /// and click tests fail.
        /// </summary>
        protected Rectangle m_btn = Rectangle.Empty;
        protected bool m_hover;

        public PanelPrompt()
        {
            var paint = Binding.Delegate(null, (PanelPrompt _, bool _) => Invalidate());
            this.BindDataContext(paint, Binding.Property((RhinoGreetModel m) => m.Legacy.DoPrompt), DualBindingMode.OneWay);
            this.BindDataContext(paint, Binding.Property((RhinoGreetModel m) => m.IsWorking), DualBindingMode.OneWay);
            var paint2 = Binding.Delegate(null, (PanelPrompt _, string _) => Invalidate());
            this.BindDataContext(paint2, Binding.Property((RhinoGreetModel m) => m.Legacy.PromptActionText), DualBindingMode.OneWay);
            this.BindDataContext(paint2, Binding.Property((RhinoGreetModel m) => m.StatusMessage), DualBindingMode.OneWay);
            // Only a true value starts a slide. False leaves any running tween to finish.
            var paint3 = Binding.Delegate(null, (PanelPrompt _, bool v) =>
            {
                if (v)
                {
                    m_slide = new S();
                    Animator.Instance.Draw(this);
                }
            });
            this.BindDataContext(paint3, Binding.Property((RhinoGreetModel m) => m.Legacy.DoPrompt), DualBindingMode.OneWay);
        }

        /// <summary>
        /// Animator frames continue while the tween has steps and stop once OnPaint clears m_slide.
        /// </summary>
        protected override bool CheckHasFrames() => m_slide?.HasSteps ?? false;

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var loc = e.Location;
            if (loc.X <= 0 || loc.Y <= 0)
                return;

            var hover = m_btn.Contains((Point)loc);
            if (hover != m_hover)
            {
                m_hover = hover;
                Cursor = hover ? Cursors.Pointer : Cursors.Default;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (m_hover)
            {
                m_hover = false;
                Cursor = Cursors.Default;
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (m_hover)
                e.Handled = true;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The release point is checked against m_btn again, so releasing after moving off the
            // button does nothing.
            if (MouseButtons.Primary == e.Buttons && m_btn.Contains((Point)e.Location) && TryGetModel(out var vm))
                vm.Legacy.InvokePromptAction();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_theme == null || Width <= 0 || Height <= 0 || !TryGetModel(out var vm))
            {
                m_btn = Rectangle.Empty;
                return;
            }

            var gx = e.Graphics;

            // Logo on left at fixed size, 20px from left, no vertical padding.
            var logoLocation = new Rectangle(20, 0, Ruler.LogoWidth, Ruler.LogoHeight);
            Artist.DrawLogoImage(e.Graphics, m_theme, logoLocation);

            // Draw a cool slide.
            var work = m_slide?.NextStep() ?? 1;
            // The tween is dropped once its value passes 1. Later paints then use 1 and
            // CheckHasFrames reports no frames.
            m_slide = work > 1 ? null : m_slide;

            // Compute button size from action text; button stays in place.
            if (vm.Legacy.DoPrompt)
            {
                var btnText = vm.Legacy.PromptActionText;
                var textW = Ruler.MeasureSize(m_theme.FontPrimary, btnText).Width;
                var padX = textW + Ruler.PromptButtonPadding * 2;
                var h = Ruler.PromptButtonHeight;
                // The button is at least PromptButtonWidth wide and grows to the text width plus
                // padding on both sides.
                var w = Math.Max(Ruler.PromptButtonWidth, padX);

                var prompt = vm.Legacy.PromptHeader;
                if (!string.IsNullOrEmpty(prompt))
                {
                    // Prompt box at bottom-right, with the button anchored at its bottom-right.
                    var boxH = Ruler.PromptBoxHeight;
                    var boxW = Ruler.PromptBoxWidth;
                    // The box slides from the right edge. For example, Width 800, boxW 300 and
                    // work 0.5 give 800 - 150 + 1 = 651; at work 1 it is 501.
                    var boxX = Convert.ToInt32(Width - work * boxW) + 1;
                    var boxY = Height - boxH - Ruler.PromptBoxMarginY;
                    var boxRect = new Rectangle(boxX, boxY, boxW, boxH);
                    Artist.DrawPromptBox(gx, m_theme, boxRect, prompt);

                    // The button is anchored to the box's right edge, so it moves with the slide;
                    // its vertical position is fixed.
                    var bx = boxRect.Right - w - Ruler.PromptBoxPadding;
                    var by = Height - h - Ruler.PromptBoxMarginY - Ruler.PromptBoxPadding;
                    m_btn = new Rectangle(bx, by, w, h);
                    Artist.DrawPromptButton(gx, m_theme, m_btn, btnText, m_hover);
                }
                else
                {
                    // Direct prompt mode: button on its own at bottom-right.
                    var bx = Convert.ToInt32((Width - work * w));
                    var by = Height - h - Ruler.PromptBoxMarginY;
                    // With no box, Width - work * w brings the button flush with the right edge at
                    // work 1. For example, Width 800, w 120 and work 0.25 give 770.
                    m_btn = new Rectangle(bx, by, w, h);
                    Artist.DrawPromptButton(gx, m_theme, m_btn, btnText, m_hover);
                }
            }
            else
            {
                // Clearing the rectangle keeps a hidden button from being hovered or clicked.
                m_btn = Rectangle.Empty;
            }

            // Working status at bottom-left while working.
            var status = vm.StatusMessage;
            // Status is drawn only while working and only when there is text.
            if (vm.IsWorking && !string.IsNullOrEmpty(status))
            {
                using (var inkBrush = new SolidBrush(m_theme.InkGray))
                {
                    var textH = Ruler.MeasureHeight(m_theme.FontPrimary);
                    // The text is placed from the bottom using the measured font height.
                    var statusY = Height - textH - 4;
                    gx.DrawText(m_theme.FontPrimary, inkBrush, 8, statusY, status);
                }
            }
        }
    }
}
