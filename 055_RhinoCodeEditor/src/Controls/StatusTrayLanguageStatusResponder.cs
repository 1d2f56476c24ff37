/*
 * Reports scripting-language loading on a status tray as busy progress. Begin shows a start
 * message once, until EndProgress clears the tray and resets the flag. Progress and status
 * callbacks replace the message with a percentage, and a complete status or a value of 100 percent
 * ends the progress. Status changes go to the UI thread through Application.Instance.Invoke.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using System;

namespace RhinoCodeEditor.Controls
{
    internal sealed class StatusTrayLanguageStatusResponder : LanguageQueryResponder
    {
        private static readonly string s_startMessage = LOC.STR("Loading Scripting Languages");
        private static readonly string s_message = LOC.STR("Loading {0}");

        private readonly StatusTray _tray;
        private readonly LanguageSpec _spec;

        /// <summary>
        /// Prevents the start message from being shown twice between begin and end.
        /// </summary>
        private bool _hasProgressMeter;
        public StatusTrayLanguageStatusResponder(StatusTray statusTray, LanguageSpec spec)
        {
            _tray = statusTray;
            _spec = spec;
        }

        public override void LoadProgressBegin()
        {
            if (_hasProgressMeter)
                return;

            _hasProgressMeter = true;
            _tray.ShowBusyProgress(_spec == LanguageSpec.Any ? s_startMessage : string.Format(s_message, _spec));
        }
        public override void LoadProgressChanged(LanguageLoadProgressReport report)
        {
            if (report.IsComplete)
                return;

            // Value is read as a fraction; e.g. 0.426 becomes 43 and is padded to three characters
            // as " 43%".
            var percentage = Convert.ToInt32(report.Value * 100);
            var message = $"{s_message} - ({report.LanguageSpec}) {percentage,3}%";
            _tray.ShowBusyProgress(message);
        }
        public override void LoadProgressEnd() => EndProgress();

        public override void StatusChanged(ILanguage language, Rhino.Runtime.Code.ProgressChangedEventArgs args)
        {
            // When no application instance exists, Invoke is skipped and nothing is shown.
            Application.Instance?.Invoke(() =>
            {
                if (language.Status.IsComplete)
                {
                    EndProgress();
                    return;
                }

                var percentage = Convert.ToInt32(language.Status.Progress.Value * 100);
                var message = $"{language.Status.Progress.Message} - ({language.Id.Name} {language.Id.Version}) {percentage,3}%";

                // A rounded value of 100 ends the progress even before the status reports
                // completion; e.g. 0.996 rounds to 100.
                if (percentage < 100) _tray.ShowBusyProgress(message);
                else EndProgress();
            });
        }

        private void EndProgress()
        {
            _tray.Clear();
            _hasProgressMeter = false;
        }
    }
}
