/*
 * Base message control for a control board: it fills its bounds with the bar color and draws a
 * width-fitted message, right-aligned and vertically centred. When built with a dismiss action,
 * hovering swaps the view to the dismiss text on the dismiss colors, and a click runs the action.
 * Fit has to run before drawing so the adjusted text matches the current width. UpdateTheme
 * refreshes the font and text color and copies the bar and text colors into the dismiss colors as
 * they stand at that moment.
 */
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;
using RhinoCodeEditor.Components;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using System;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a message oriented control to use in a <see cref="ControlBoard"/>.
    /// It also can act as a basic animation and output based on the needs.
    /// </summary>
    internal abstract class ControlBoardMessage : ControlBoardProgress
    {
        #region Members

        /// <summary>
        /// Set only by the dismiss-capable constructor; OnMouseDown runs it when present.
        /// </summary>
        protected Action? m_dismissAction;
        /// <summary>
        /// Marks the dismiss-capable construction; both this and the hover flag must be true for
        /// Draw to show the dismiss view.
        /// </summary>
        protected bool m_canDrawDismiss;
        /// <summary>
        /// Hover state, set on mouse enter and cleared on mouse leave.
        /// </summary>
        protected bool m_drawDismiss;

        protected string m_message = string.Empty;
        /// <summary>
        /// Message after fitting to the available width in Fit; drawing uses this rather than
        /// m_message.
        /// </summary>
        protected string m_adjustedText = string.Empty;

        /// <summary>
        /// Replaced in UpdateTheme with a platform-specific size.
        /// </summary>
        protected Eto.Drawing.Font m_font = Eto.Drawing.SystemFonts.Default();
        protected Eto.Drawing.Color m_textColor = Eto.Drawing.Colors.White;

        protected string m_dismissMessage = string.Empty;
        protected Eto.Drawing.Color m_dismissBarColor = Eto.Drawing.Colors.White;
        protected Eto.Drawing.Color m_dismissTextColor = Eto.Drawing.Colors.White;

        #endregion
        #region Constructors

        public ControlBoardMessage(string message)
        {
            m_message = message;
            m_adjustedText = message;
        }
        /// <summary>
        /// Only this constructor enables the dismiss view and the click action.
        /// </summary>
        public ControlBoardMessage(string message, Action dismissAction, string dismissMessage)
        {
            m_message = message;
            m_adjustedText = message;
            m_dismissAction = dismissAction;
            m_dismissMessage = dismissMessage;

            m_canDrawDismiss = true;
        }

        #endregion
        #region Methods

        /// <summary>
        /// A non-blank message hides the tray; a blank or whitespace-only message keeps the tray in
        /// its default style.
        /// </summary>
        public override ControlBoardProgressTrayStyle GetTrayStyle(ControlBoardTraySide side)
        {
            if (!string.IsNullOrWhiteSpace(m_message))
                return ControlBoardProgressTrayStyle.Hidden;

            return ControlBoardProgressTrayStyle.Default;
        }

        #endregion
        #region Drawing

        public override void Fit(Eto.Drawing.Size size)
        {
            base.Fit(size);
            // The text gets the width minus Theme.LayoutSpacing on each side; e.g. width 400 with
            // spacing 8 fits the message into 384 px.
            m_adjustedText = m_message.FitText(m_font, size.Width - Theme.LayoutSpacing * 2);
        }

        public override void Draw(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, Eto.Drawing.Padding border)
        {
            // Hover swaps the whole content for the dismiss view; borders are drawn last in both
            // cases so they sit on top of the fill.
            if (m_canDrawDismiss && m_drawDismiss)
                DrawDismiss(graphics, bounds, padding, border);
            else DrawDefault(graphics, bounds, padding, border);

            DrawBorders(graphics, bounds, border);
        }

        #endregion
        #region Themes

        public override void UpdateTheme()
        {
            base.UpdateTheme();
            var theme = ThemeRegistry.ActiveTheme;

            // On Windows the default system font is requested at size 11; elsewhere null keeps the
            // platform's default size.
            m_font = Eto.Drawing.SystemFonts.Default(RhinoCode.TargetOS != TargetOS.Windows ? null : 11);
            m_textColor = theme.MessageTextColor;

            // The dismiss colors are snapshots taken here, so a bar or text color set after this
            // call does not reach them.
            m_dismissBarColor = m_progressBarColor;
            m_dismissTextColor = m_textColor;
        }

        #endregion
        #region Virtuals

        protected virtual void DrawDefault(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, Eto.Drawing.Padding border)
        {
            graphics.FillRectangle(m_progressBarColor, bounds);
            DrawMessage(graphics, bounds, padding);
        }
        protected virtual void DrawDismiss(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, Eto.Drawing.Padding border)
        {
            graphics.FillRectangle(m_dismissBarColor, bounds);
            DrawMessage(graphics, bounds, padding, m_dismissMessage, m_dismissTextColor);
        }
        /// <summary>
        /// Draws the fitted message in the normal text color.
        /// </summary>
        protected virtual void DrawMessage(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding)
        {
            DrawMessage(graphics, bounds, padding, m_adjustedText, m_textColor);
        }

        protected virtual void DrawMessage(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, string message, Eto.Drawing.Color color)
        {
            // Measures with the control's font so the position below can be worked out from the
            // real text size.
            var size = graphics.MeasureString(m_font, message);
            DrawMessage(graphics, bounds, padding, message, color, size);
        }
        protected virtual void DrawMessage(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, string message, Eto.Drawing.Color color, Eto.Drawing.SizeF size)
        {
            // Right-aligned inside the right padding and vertically centred; e.g. bounds width 300
            // and height 24, text 120 by 14 and right padding 6 give x 174 and y 5.
            float x = bounds.Right - size.Width - padding.Right;
            float y = (bounds.Height - size.Height) / 2;

            graphics.DrawText(m_font, color, x, y, message);
        }

        #endregion

        /// <summary>
        /// Only the flag changes here; no redraw is requested in this method.
        /// </summary>
        protected override void OnMouseEnter(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            m_drawDismiss = true;
        }
        protected override void OnMouseLeave(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            m_drawDismiss = false;
        }
        /// <summary>
        /// Clicks do nothing unless the control was built with a dismiss action, and any exception
        /// thrown by that action is swallowed.
        /// </summary>
        protected override void OnMouseDown(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (m_canDrawDismiss)
            {
                if (m_dismissAction is not null)
                {
                    try { m_dismissAction(); } catch { }
                }
            }
        }
    }
}
