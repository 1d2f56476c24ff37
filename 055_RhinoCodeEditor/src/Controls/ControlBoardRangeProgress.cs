/*
 * Fills a bar from the left edge to the fraction of the width given by m_position and draws the
 * right-aligned message over it. Fit records, for each tray side, whether the fill reaches far
 * enough for tray text to sit on the bar, and GetTrayStyle turns that into a tray style. The
 * message color switches once the fill reaches the text on the right.
 */
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a range based (0.0% - 100.0%) message oriented control to use in a <see cref="ControlBoard"/>.
    /// It also can act as an animation and output based on the needs.
    /// </summary>
    internal abstract class ControlBoardRangeProgress : ControlBoardMessage
    {
        #region Members

        /// <summary>
        /// Used as a fraction of the width, e.g. 0.25 on a 400 px bar fills 100 px; it is not
        /// clamped here.
        /// </summary>
        protected float m_position;

        protected bool m_textOnMessageL = false;
        protected bool m_textOnMessageR = false;
        protected Eto.Drawing.Color m_textOnMessageColor = Eto.Drawing.Colors.White;

        /// <summary>
        /// Measured during DrawMessage, so Fit works from the size found in the previous draw, and
        /// the size is empty before the first draw.
        /// </summary>
        protected Eto.Drawing.SizeF m_textSize = Eto.Drawing.Size.Empty;

        #endregion
        #region Constructors

        public ControlBoardRangeProgress(float position, string message)
          : base(message)
        {
            m_position = position;

            UpdateTheme();
        }

        #endregion
        #region Methods 

        public override ControlBoardProgressTrayStyle GetTrayStyle(ControlBoardTraySide side)
        {
            // Right and any other side both use the right-hand flag.
            bool textOnMessage = side switch
            {
                ControlBoardTraySide.Left => m_textOnMessageL,
                ControlBoardTraySide.Right or _ => m_textOnMessageR
            };

            // A non-blank message hides the tray before the side flags are considered.
            if (!string.IsNullOrWhiteSpace(m_message))
                return ControlBoardProgressTrayStyle.Hidden;

            if (!textOnMessage)
                return ControlBoardProgressTrayStyle.Default;

            return ControlBoardProgressTrayStyle.TextOnMessage;
        }

        #endregion
        #region Drawing

        public override void Fit(Eto.Drawing.Size size)
        {
            base.Fit(size);

            // pointL is the fill's right edge in pixels; e.g. 0.5 on 400 gives 200, which sets the
            // left flag (200 >= 50), while the right flag needs 200 >= 400 minus half the text
            // width, so an 80 px text requires 360.
            var pointL = size.Width * m_position;

            m_textOnMessageL = pointL >= 50;
            m_textOnMessageR = pointL >= size.Width - m_textSize.Width / 2;
        }

        public override void Draw(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, Eto.Drawing.Padding border)
        {
            // The fill width is proportional to m_position, and the rest of the bounds stays
            // unfilled.
            float width = bounds.Width * m_position;
            var area = new Eto.Drawing.RectangleF(bounds.X, bounds.Y, width, bounds.Height);
            graphics.FillRectangle(m_progressBarColor, area);

            DrawMessage(graphics, bounds, padding);
            DrawBorders(graphics, bounds, border);
        }

        protected override void DrawMessage(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding)
        {
            // Measuring here refreshes m_textSize for the next Fit; the text uses the on-bar color
            // once the fill reaches the right-hand text, and the tray text color otherwise.
            m_textSize = graphics.MeasureString(m_font, m_adjustedText);
            base.DrawMessage(graphics, bounds, padding, m_adjustedText,
                       m_textOnMessageR ? m_textOnMessageColor : m_textColor, m_textSize);
        }

        #endregion
        #region Themes

        /// <summary>
        /// Plain text uses the tray text color, while text over the bar uses the message text
        /// color.
        /// </summary>
        public override void UpdateTheme()
        {
            base.UpdateTheme();
            var theme = ThemeRegistry.ActiveTheme;

            m_textOnMessageColor = theme.MessageTextColor;
            m_textColor = theme.TrayTextColor;
        }

        #endregion
    }
}
