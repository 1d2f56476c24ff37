/*
 * Busy progress for the status tray: it fills its bounds with a fixed background and then draws
 * the sliding bars at the top and the message. Its message can be replaced in place and refitted,
 * which lets StatusTray reuse a single instance.
 */
using Eto.Drawing;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
    internal class StatusTrayProgress : ControlBoardBusyProgress
    {
        #region Members

        protected readonly Color m_background;
        #endregion

        #region Constructors

        public StatusTrayProgress(int height, string message, Color background, Color progressBar) : base(message, ControlBoardProgressLocation.Top, height)
        {
            m_height = height;
            m_background = background;
            m_progressBarColor = progressBar;

            UpdateTheme();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Fit has to follow the message change so the adjusted text matches both the new message
        /// and the width.
        /// </summary>
        public void SetMessageAndFit(string message, Size size)
        {
            m_message = message;
            m_adjustedText = m_message;

            Fit(size);
        }

        #endregion
        #region Drawing

        public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
        {
            graphics.FillRectangle(m_background, bounds);
            base.Draw(graphics, bounds, padding, border);
        }

        #endregion
    }
}
