/*
 * Control board that places its progress bar at the top and offers two themed progress styles,
 * restore and busy. The Show methods reuse a StatusTrayProgress already on the canvas by updating
 * its message and refitting it, and otherwise create a new one with that style's colors.
 * UpdateTheme recomputes those colors, so a progress that is already showing keeps the colors it
 * was created with.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodeEditor.Controls
{
    internal abstract class StatusTray : ControlBoard
    {
        /// <summary>
        /// Message shown when no text is given.
        /// </summary>
        private static readonly string s_message = LOC.STR("Restoring Packages");

        #region Members

        protected Color m_restoreProgress;
        protected Color m_restore;

        protected Color m_busyProgress;
        protected Color m_busy;

        #endregion
        #region Constructors

        public StatusTray()
        {
            ProgressBarLocation = ControlBoardProgressLocation.Top;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Factories that tie reporters and responders to this tray.
        /// </summary>
        public StatusTrayProgressReporter CreateProgressReporter(bool enabled = true) => new(this, enabled);
        public StatusTrayLanguageStatusResponder CreateStatusResponder(LanguageSpec spec) => new(this, spec);

        public void ShowContextProgress() => ShowProgress(m_restore, m_restoreProgress);
        public void ShowContextProgress(string message) => ShowProgress(message, m_restore, m_restoreProgress);
        public void ShowBusyProgress() => ShowProgress(m_busy, m_busyProgress);
        public void ShowBusyProgress(string message) => ShowProgress(message, m_busy, m_busyProgress);
        /// <summary>
        /// The colors only matter when a new progress is created; an existing one keeps its own
        /// colors and only receives the default message.
        /// </summary>
        protected void ShowProgress(Color background, Color progressBar)
        {
            if (m_canvas is StatusTrayProgress holder)
            {
                holder.SetMessageAndFit(s_message, Size);
                return;
            }

            ShowProgress(new StatusTrayProgress(ProgressBarHeight, s_message, background, progressBar));
        }
        protected void ShowProgress(string message, Color background, Color progressBar)
        {
            if (m_canvas is StatusTrayProgress holder)
            {
                holder.SetMessageAndFit(message, Size);
                return;
            }

            ShowProgress(new StatusTrayProgress(ProgressBarHeight, message, background, progressBar));
        }

        #endregion
        #region Themes

        public override void UpdateTheme()
        {
            base.UpdateTheme();
            var theme = ThemeRegistry.ActiveTheme;

            BackgroundColor = theme.TrayColor;

            m_restore = theme.MessageRestoreColor;
            // Each bar color is derived from its background by a theme-dependent adjustment of
            // 0.7.
            m_restoreProgress = m_restore.AdjustByTheme(theme.Appearance, adjustment: 0.7f);

            m_busy = theme.MessageBusyColor;
            m_busyProgress = m_busy.AdjustByTheme(theme.Appearance, adjustment: 0.7f);
        }

        #endregion
    }
}
