/*
 * Draws an endless busy animation: a row of equal bars along the top or bottom edge slides right
 * by a fixed step on every Draw call, and the message is drawn over it. Subclasses choose the bar
 * color, and HasFrames stays true, so the animation never reports an end of its own.
 */
namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a busy message oriented control to use in a <see cref="ControlBoard"/>.
    /// </summary>
    internal abstract class ControlBoardBusyProgress : ControlBoardMessage
    {
        #region Members

        protected ControlBoardProgressLocation m_location;

        protected int m_width;
        protected int m_height;
        protected int m_spacing;
        protected int m_speed;
        /// <summary>
        /// Current horizontal shift of the bar pattern, kept between draws and wrapped back to zero
        /// once it reaches one full bar-plus-gap period.
        /// </summary>
        protected int m_offset;

        public override bool HasFrames { get; } = true;
        #endregion
        #region Constructors

        public ControlBoardBusyProgress(string message, ControlBoardProgressLocation location, int height, int width = 128, int spacing = 6, int speed = 4)
          : base(message)
        {
            m_location = location;
            m_width = width;
            m_height = height;
            m_spacing = spacing;
            m_speed = speed;
        }

        #endregion
        #region Drawing

        public override void Draw(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, Eto.Drawing.Padding border)
        {
            DrawBorders(graphics, bounds, border);

            // One period is a bar plus its gap; with width 128 and spacing 6 the pattern repeats
            // every 134 px, so wrapping at 134 loops without a visible jump.
            var ws = m_width + m_spacing;
            if (m_offset >= ws)
                m_offset = 0;

            // Top puts the bars at y 0; otherwise they sit on the bottom edge, e.g. bounds height
            // 24 with bar height 3 gives y 21.
            float y = m_location == ControlBoardProgressLocation.Top ? 0 : bounds.Height - m_height;

            // Starting one period left of zero lets a partly visible bar slide in from the left
            // edge; e.g. offset 8 places bars at -126, 8, 142 and so on.
            float x = m_offset - ws;
            while (x < bounds.Width)
            {
                graphics.FillRectangle(m_progressBarColor,
                    new Eto.Drawing.RectangleF(x, y, m_width, m_height)
                );
                x += ws;
            }

            // Advancing after drawing means the next Draw shows the shift; with speed 4 and period
            // 134 the offset runs 0, 4 … 132 and then resets, a cycle of 34 draws.
            m_offset += m_speed;
            DrawMessage(graphics, bounds, padding);
        }

        #endregion
    }
}
