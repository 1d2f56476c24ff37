/*
 * Shows the loading and initialization of scripting languages on the Rhino status-bar meter. It
 * pumps the Eto UI loop after each update so the meter repaints while work blocks. Load callbacks
 * and per-language status callbacks share one meter through m_hasProgressMeter.
 * EnsureProgressMeter opens the meter only when none is shown. LoadProgressEnd hides it and clears
 * the flag, so the next phase opens a fresh one.
 */
using Eto.Forms;
using RhinoCodePlatform.PriviZa.Editor;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodePlatform.PriviZa.Languages
{
  public class RhinoProgressBarLanguageQueryResponder : LanguageQueryResponder
  {
    protected static readonly string s_langLoadMessage = Localization.LocalizeString(@"Loading Scripting Languages", 10);
    protected static readonly string s_langInitMessage = Localization.LocalizeString(@"Initializing Scripting Languages", 9);
    protected bool m_hasProgressMeter;
    public override void LoadProgressBegin()
    {
      EnsureProgressMeter(s_langLoadMessage);
      Application.Instance?.RunIteration();
    }

    public override void LoadProgressChanged(LanguageLoadProgressReport report)
    {
      // Complete reports are skipped here; hiding the meter is left to LoadProgressEnd.
      if (report.IsComplete)
        return;

      // The value is scaled onto the 0 to 100 meter, so 0.42 becomes 42.
      int progress = Convert.ToInt32(report.Value * 100f);
      StatusBar.UpdateProgressMeter(LanguagesVM.GetLanguageLoadReportMessage(report),  progress, true);
      Application.Instance?.RunIteration();
    }

    public override void LoadProgressEnd()
    {
      StatusBar.HideProgressMeter();
      m_hasProgressMeter = false;
      Application.Instance?.RunIteration();
    }

    public override void StatusChanged(ILanguage language, Rhino.Runtime.Code.ProgressChangedEventArgs args)
    {
      // A completed language status closes the meter through the same path as the end of loading.
      if (language.Status.IsComplete)
      {
        LoadProgressEnd();
        return;
      }

      EnsureProgressMeter(s_langInitMessage);

      int progress = Convert.ToInt32(language.Status.Progress.Value * 100f);
      StatusBar.UpdateProgressMeter(language.Status.Progress.Message, progress, true);
      Application.Instance?.RunIteration();
    }

    private void EnsureProgressMeter(string message)
    {
      if (m_hasProgressMeter)
        return;

      m_hasProgressMeter = true;
      StatusBar.ShowProgressMeter(0, 100, message, true, false);
    }
  }
}
