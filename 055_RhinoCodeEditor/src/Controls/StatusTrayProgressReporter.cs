/*
 * Forwards context progress reports to a status tray. When enabled, it shows the context progress
 * at once and sends each message through the UI thread. When disabled, it only keeps the latest
 * message, which Begin shows once it enables the reporter. A complete report clears the tray
 * whether the reporter is enabled or not.
 */
using Eto.Forms;
using Rhino.Collections;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Controls
{
    internal sealed class StatusTrayProgressReporter : ContextProgressReporter
    {
        private readonly StatusTray _tray;

        private bool _enabled;
        private string _last = string.Empty;
        public StatusTrayProgressReporter(StatusTray statusTray, bool enabled = true) : base(false)
        {
            _tray = statusTray;
            _enabled = enabled;

            if (_enabled) BeginContextProgress();
        }

        /// <summary>
        /// Does nothing if the reporter is already enabled.
        /// </summary>
        public void Begin()
        {
            if (_enabled) return;

            _enabled = true;
            BeginContextProgress();
            UpdateStatusBar(_last);
        }

        public override void Report(Rhino.Runtime.Code.ProgressReport report)
        {
            if (IsSilent(report))
                return;

            if (report.IsComplete)
            {
                Application.Instance.Invoke(() => _tray.Clear());
                return;
            }

            if (_enabled) UpdateStatusBar(report.Message);
            else _last = report.Message;
        }

        #region Routines

        private void BeginContextProgress() => _tray.ShowContextProgress();
        private void UpdateStatusBar(string message)
        {
            Application.Instance.Invoke(() =>
            {
                _tray.ShowContextProgress(message);
                // Runs one pass of the UI loop so the new message is painted while the caller is
                // still busy.
                Application.Instance.RunIteration();
            });
        }

        #endregion
    }
}
