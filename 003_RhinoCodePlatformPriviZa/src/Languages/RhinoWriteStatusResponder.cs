/*
 * Writes scripting-language load and status progress to the Rhino command line as text lines with
 * a whole-number percentage, one line per report.
 */
using System;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using LanguageLifecycle = Rhino.Runtime.Code.Languages.Lifecycle;

namespace RhinoCodePlatform.PriviZa.Languages
{
    /// <summary>
    /// A "progress" responder which writes to the Rhino Console.
    /// </summary>
    public sealed class RhinoWriteStatusResponder : LanguageQueryResponder
    {
        private static readonly string s_message = Localization.LocalizeString("Initializing Scripting Languages", 9);

        public override void LoadProgressChanged(LanguageLoadProgressReport report)
        {
            // Only phases ordered before Complete are written, so a report in the Complete phase
            // prints nothing.
            if (report.Phase < LanguageLifecycle.Complete)
            {
                // The fractional value is scaled to a percent, so 0.5 prints as 50%.
                var percent = Convert.ToInt32(report.Value * 100f);
                var message = report.GetLoadReportMessage();
                RhinoApp.WriteLine($"{message} ({percent}%)");
            }
        }

        public override void StatusChanged(ILanguage language, Rhino.Runtime.Code.ProgressChangedEventArgs args)
        {
            var message = language.Status!.Progress.Message;
            var percent = Convert.ToInt32(language.Status!.Progress.Value * 100f);
            // Status lines start with the localized start message; load lines use the report's own
            // message instead.
            RhinoApp.WriteLine($"{s_message} ({percent}%): {message}");
        }
    }
}
