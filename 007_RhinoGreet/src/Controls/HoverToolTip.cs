/*
 * Delayed hover tooltip painted inside an owner Drawable instead of a native window. The owner
 * calls Track on each hover update and calls Draw from its paint handler. One UITimer counts both
 * the show and the shorter hide delay. State changes only invalidate the owner, so the next paint
 * adds or removes the box.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet.Layers;

namespace RhinoGreet.Controls
{
    internal class HoverToolTip
    {
        /// <summary>
        /// Seconds, as UITimer.Interval expects.
        /// </summary>
        public const double ShowDelay = 0.5;
        public const double HideDelay = 0.15;
        protected readonly Drawable m_owner;
        protected readonly UITimer m_timer = new UITimer();
        protected readonly List<string> m_lines = new List<string>();
        /// <summary>
        /// True once the show delay has elapsed, while m_hiding marks a pending hide that a
        /// returning hover can cancel.
        /// </summary>
        protected bool m_shown;
        protected bool m_hiding;
        protected string m_text = string.Empty;
        protected Rectangle m_anchor = Rectangle.Empty;

        public HoverToolTip(Drawable owner)
        {
            m_owner = owner;
            m_timer.Elapsed += OnElapsed;
            // Clears the owner's native tooltip so only this painted one appears.
            m_owner.ToolTip = string.Empty;
            m_owner.UnLoad += (s, e) => Hide();
        }

        public void Track(string text, Rectangle anchor)
        {
            // Empty text means no target. A visible tip gets a hide countdown, started once and
            // not restarted by repeated calls, while a pending show is cancelled.
            if (string.IsNullOrEmpty(text))
            {
                if (m_shown)
                {
                    if (!m_hiding)
                    {
                        m_hiding = true;
                        Start(HideDelay);
                    }
                }
                else
                {
                    m_timer.Stop();
                    m_text = string.Empty;
                }
                return;
            }
            // Computed before the fields are overwritten, so it compares against the previous
            // target.
            var changed = m_anchor != anchor || !string.Equals(m_text, text, StringComparison.Ordinal);
            m_hiding = false;
            m_text = text;
            m_anchor = anchor;
            if (m_shown)
            {
                // Stopping the timer cancels a pending hide. The tip stays up and repaints only if
                // the text or anchor moved.
                m_timer.Stop();
                if (changed)
                    m_owner.Invalidate();
            }
            else
            {
                // Start restarts the countdown, so moving between targets before it elapses keeps
                // postponing the show.
                Start(ShowDelay);
            }
        }

        public void Hide()
        {
            m_timer.Stop();
            m_hiding = false;
            m_text = string.Empty;
            if (m_shown)
            {
                m_shown = false;
                m_owner.Invalidate();
            }
        }

        public void Draw(Graphics graphics, Layers.Theme theme, Size bounds)
        {
            if (!m_shown || string.IsNullOrEmpty(m_text) || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            var margin = Ruler.ToolTipMargin;
            var pad = Ruler.ToolTipPadding;
            // The wrap width excludes the margin and the padding on both sides. For example, a
            // 300-wide control with margin 4 and padding 6 leaves 280.
            var textWidth = bounds.Width - (margin * 2) - (pad * 2);
            if (textWidth <= 0)
                return;
            var font = theme.FontPrimary;
            var lineHeight = Ruler.MeasureHeight(font);
            m_lines.Clear();
            var widest = 0;
            foreach (var paragraph in Ruler.WrapText(font, m_text, textWidth))
            {
                m_lines.Add(Ruler.FitPath(font, paragraph, textWidth, out var lineSize, out _));
                widest = Math.Max(widest, lineSize.Width);
            }
            if (m_lines.Count == 0)
                return;
            // Counts the lines that fit, with a minimum of one, and drops the rest. With height
            // 200, margin 4, padding 6 and line height 15, floor(180 / 15) = 12.
            var maxLines = Math.Max(1, Convert.ToInt32(Math.Floor((bounds.Height - ((margin + pad) * 2)) / lineHeight)));
            if (m_lines.Count > maxLines)
                m_lines.RemoveRange(maxLines, m_lines.Count - maxLines);
            var width = widest + (pad * 2);
            var height = Convert.ToInt32(Math.Ceiling(m_lines.Count * lineHeight)) + (pad * 2);
            var left = m_anchor.X;
            var top = m_anchor.Bottom + Ruler.ToolTipGap;
            // The box goes below the anchor, flips above it if it would cross the bottom margin,
            // and is then clamped. Math.Max runs last, so a box too large for the control sticks
            // to the top-left margin.
            if (top + height > bounds.Height - margin)
                top = m_anchor.Y - Ruler.ToolTipGap - height;
            left = Math.Max(margin, Math.Min(left, bounds.Width - width - margin));
            top = Math.Max(margin, Math.Min(top, bounds.Height - height - margin));
            var box = new Rectangle(left, top, width, height);
            // Antialiasing is restored before the text is drawn, so it affects only the box fill
            // and outline.
            var antialias = graphics.AntiAlias;
            graphics.AntiAlias = true;
            Artist.DrawRoundedBoxFilled(graphics, box, theme.ToolTipFill);
            Artist.DrawRoundedBox(graphics, box, theme.ToolTipBorder);
            graphics.AntiAlias = antialias;
            using (var brush = new SolidBrush(theme.ToolTipInk))
            {
                float y = top + pad;
                foreach (var line in m_lines)
                {
                    graphics.DrawText(font, brush, left + pad, y, line);
                    y += lineHeight;
                }
            }
        }

        protected void Start(double seconds)
        {
            m_timer.Stop();
            m_timer.Interval = seconds;
            m_timer.Start();
        }

        protected void OnElapsed(object sender, EventArgs e)
        {
            // The timer is stopped on every tick and restarted only through Start.
            m_timer.Stop();
            if (m_hiding)
            {
                Hide();
                return;
            }
            if (!m_shown && !string.IsNullOrEmpty(m_text))
            {
                m_shown = true;
                m_owner.Invalidate();
            }
        }
    }
}
