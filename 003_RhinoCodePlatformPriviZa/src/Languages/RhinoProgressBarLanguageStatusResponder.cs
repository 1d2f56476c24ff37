/*
 * Shows scripting-language load and status progress as a 0–100 meter on the Rhino status bar. The
 * begin call and status updates both go through EnsureProgressMeter, whose flag shows the meter
 * only once until LoadProgressEnd hides it and clears the flag. After each change, one Eto
 * event-loop iteration runs, when an Eto application exists, so pending UI events such as redraws
 * are processed.
 */
using System;
using EtoApplication = Eto.Forms.Application;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using LanguageLifecycle = Rhino.Runtime.Code.Languages.Lifecycle;

namespace RhinoCodePlatform.PriviZa.Languages
{
    /// <summary>
    /// A progress status responder which presents some visual indication (a percentage)
    /// on the Rhino window's status (at bottom)
    /// </summary>
    public sealed class RhinoProgressBarLanguageStatusResponder : ProgressStatusResponder
    {
        /// <summary>
        /// True once the meter has been shown; only LoadProgressEnd sets it back to false.
        /// </summary>
        private bool _hasProgressMeter;
        private static readonly string s_startMessage = Localization.LocalizeString("Initializing Scripting Languages", 9);

        /// <inheritdoc />
        public override void LoadProgressBegin()
        {
            EnsureProgressMeter();
            EtoApplication.Instance?.RunIteration();
        }

        public override void LoadProgressChanged(LanguageLoadProgressReport report)
        {
            // Completed reports change nothing here; hiding the meter is left to LoadProgressEnd.
            if (report.IsComplete) return;
            // The report value is a fraction, so 0.42 becomes 42 on the 0–100 meter.
            var percent = Convert.ToInt32(report.Value * 100f);
            StatusBar.UpdateProgressMeter(report.GetLoadReportMessage(), percent, true);
            EtoApplication.Instance?.RunIteration();
        }

        public override void LoadProgressEnd()
        {
            StatusBar.HideProgressMeter();
            _hasProgressMeter = false;
            EtoApplication.Instance?.RunIteration();
        }
        
        public override void StatusChanged(ILanguage language, Rhino.Runtime.Code.ProgressChangedEventArgs args)
        {
            // A completed status closes the meter and clears the flag, so a later incomplete
            // status opens a new meter through EnsureProgressMeter.
            if (language.Status!.IsComplete)
            {
                LoadProgressEnd();
                return;
            }
            EnsureProgressMeter();
            var percent = Convert.ToInt32(language.Status!.Progress.Value * 100f);
            StatusBar.UpdateProgressMeter(language.Status!.Progress.Message, percent, true);
            EtoApplication.Instance?.RunIteration();
        }

        /// <summary>
        /// Shows the meter with a 0–100 range and the localized start message on first use; later
        /// calls return at once.
        /// </summary>
        private void EnsureProgressMeter()
        {
            if (_hasProgressMeter) return;
            _hasProgressMeter = true;
            StatusBar.ShowProgressMeter(0, 100, s_startMessage, true, false);
        }
    }
}
