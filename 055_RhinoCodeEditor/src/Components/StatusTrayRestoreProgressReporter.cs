/*
 * Reports package restore progress to a status tray. When enabled, each message is shown on the UI
 * thread; while disabled, the latest message is held until Enable shows it.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhinoceros = Rhino.Runtime.Code.Platforms.Rhinoceros;

namespace RhinoCodeEditor.Components
{
  public class StatusTrayRestoreProgressReporter : ContextProgressReporter
  {
    protected static readonly string s_message = Rhino.UI.LOC.STR("Restoring Packages");
    
    protected readonly BaseStatusTray m_tray;
    protected bool m_enabled;
    protected string m_last = string.Empty;

    public StatusTrayRestoreProgressReporter(BaseStatusTray statusTray, bool enabled = true) : base(false)
    {
      m_tray = statusTray;
      m_enabled = enabled;
      if (m_enabled)
      {
        // The restore message appears as soon as an enabled reporter is created.
        BeginContextProgress();
      }
    }

    public void Enable()
    {
      if (m_enabled) { return; }
      
      m_enabled = true;
      BeginContextProgress();
      UpdateStatusBar(m_last);
    }

    public override void Report(ProgressReport report)
    {
      if (IsSuppressed(report))
      {
        return;
      }

      // Completion clears the tray even while the reporter is disabled.
      if (report.IsComplete)
      {
        Application.Instance.Invoke(() => m_tray.ClearCanvas());
        return;
      }

      if (m_enabled)
      {
        UpdateStatusBar(report.Message);
        return;
      }
      
      m_last = report.Message;
    }

    protected virtual void UpdateStatusBar(string message)
    {
      Application.Instance.Invoke(() =>
      {
        m_tray.ShowContextProgress(message);
        // Running one UI loop iteration lets the tray repaint before Invoke returns.
        Application.Instance.RunIteration();
      });
    }

    void BeginContextProgress()
    {
      m_tray.ShowContextProgress(s_message);
    }
  }
}
