/*
 * Turns language loading and status events into busy messages on a status tray, and clears the
 * tray when loading or a language finishes. A flag stops the starting message from being shown
 * twice until the progress is ended.
 */
using System;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using LOC = Rhino.UI.LOC;
using Rhinoceros = Rhino.Runtime.Code.Platforms.Rhinoceros;

namespace RhinoCodeEditor.Components
{
  public class StatusTrayLanguageStatusResponder : LanguageQueryResponder
  {
    protected static readonly string s_startMessage = LOC.STR("Loading Scripting Languages");
    protected static readonly string s_message = LOC.STR("Loading {0}");
    
    protected readonly BaseStatusTray m_tray;
    protected readonly LanguageSpec m_spec;
    
    protected bool m_hasProgressMeter = false;

    public StatusTrayLanguageStatusResponder(BaseStatusTray statusTray, LanguageSpec spec)
    {
      m_tray = statusTray;
      m_spec = spec;
    }  

    public override void LoadProgressBegin()
    {
        if (m_hasProgressMeter) { return; }
        
        m_hasProgressMeter = true;
        // When waiting on any language, a generic message is shown; otherwise the spec fills in
        // the message.
        m_tray.ShowBusyProgress(m_spec == LanguageSpec.Any ? s_startMessage : string.Format(s_message, m_spec));
    }
    
    public override void LoadProgressChanged(LanguageLoadProgressReport report)
    {
      if (report.IsComplete) { return; }

      int baseline = Convert.ToInt32(report.Value * 100);
      // For example, a report value of 0.42 gives " 42%" after the language's loading message,
      // with the percent padded to three places.
      string message = $"{string.Format(s_message, report.LanguageSpec)} {baseline,3}%";
      m_tray.ShowBusyProgress(message);
    }
    
    public override void LoadProgressEnd()
    {
      EndProgress();
    }

    public override void StatusChanged(ILanguage language, ProgressChangedEventArgs args)
    {
      // Status changes are marshalled onto the UI thread; if there is no application instance,
      // nothing is shown.
      Application.Instance?.Invoke(() =>
      {
        if (language.Status.IsComplete)
        {
          EndProgress();
          return;
        }

        int baseline = Convert.ToInt32(language.Status.Progress.Value * 100);
        string message = $"{language.Status.Progress.Message} - ({language.Id.Name} {language.Id.Version}) {baseline,3}%";
        // The percent is rounded, so a value of 0.996 already reaches 100 and ends the progress.
        if (baseline < 100)
        {
          m_tray.ShowBusyProgress(message);
        }
        else
        {
          EndProgress();
        }
      });
    }

    void EndProgress()
    {
      m_tray.ClearCanvas();
      m_hasProgressMeter = false;
    }
  }
}
