/*
 * Writes language load and initialization progress to the Rhino command line as text with a
 * whole-number percentage.
 */
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.PriviZa.Editor;

namespace RhinoCodePlatform.PriviZa.Languages
{
  public class RhinoWriteQueryResponder : LanguageQueryResponder
  {
    private static readonly string s_message = Rhino.UI.Localization.LocalizeString(@"Initializing Scripting Languages", 9);
    public override void LoadProgressChanged(LanguageLoadProgressReport report)
    {
      // Only phases that compare below Syntaxes are printed; Syntaxes and later phases are
      // dropped.
      if (report.Phase >= LanguageLoadPhase.Syntaxes)
        return;

      int progress = Convert.ToInt32(report.Value * 100f);
      string message = LanguagesVM.GetLanguageLoadReportMessage(report);
      Rhino.RhinoApp.WriteLine($"{message} ({progress}%)");
    }

    public override void StatusChanged(ILanguage language, Rhino.Runtime.Code.ProgressChangedEventArgs args)
    {
      string message = language.Status.Progress.Message;
      // A progress value of 0.5 prints as 50%.
      int progress = Convert.ToInt32(language.Status.Progress.Value * 100f);
      Rhino.RhinoApp.WriteLine($"{s_message} ({progress}%): {message}");
    }
  }
}
