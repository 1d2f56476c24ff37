/*
 * Status bar strip that shows progress messages in two colour schemes, restore and busy, both
 * taken from the active theme. Every message goes through ShowProgress, which reuses a
 * StatusTrayProgress canvas already on screen or otherwise puts up a new one. A delayed busy
 * message waits on a token that any later ShowCanvas or ClearCanvas cancels, so a stale message
 * cannot appear after the tray has changed. The tray also creates the restore reporter and the
 * language responder that drive it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseStatusTray : ControlBoard
  {
    protected Color m_restoreProgress;
    protected Color m_restore;
    protected Color m_busyProgress;
    protected Color m_busy;

    protected readonly AutoTokenSource m_progressTokens = new AutoTokenSource();

    public BaseStatusTray()
    {
      ProgressBarLocation = ControlBoardProgressLocation.Top;
    }

    public StatusTrayRestoreProgressReporter CreateRestoreProgressReporter(bool enabled = true)
    {
      return new StatusTrayRestoreProgressReporter(this, enabled);
    } 
    
    public StatusTrayLanguageStatusResponder CreateStatusResponder(LanguageSpec spec)
    {
      return new StatusTrayLanguageStatusResponder(this, spec);
    }

    public void ShowContextProgress(string message)
    {
      ShowProgress(message, m_restore, m_restoreProgress);
    }

    public void ShowBusyProgress(string message)
    {
      ShowProgress(message, m_busy, m_busyProgress);
    } 

    /// <summary>
    /// If progress is already showing, the new message replaces it at once instead of waiting.
    /// </summary>
    public void ShowBusyProgressLater(string message, int delayMilliseconds)
    {
      if (HasProgress)
      {
        ShowProgress(message, m_busy, m_busyProgress);
        return;  
      }
      
      CancellationToken token = m_progressTokens.NextToken();
      ShowProgressLater(message, delayMilliseconds, token);
    }

    public override void ShowCanvas(ControlBoardCanvas progress)
    {
      m_progressTokens.Cancel();
      base.ShowCanvas(progress);
    }

    public override void ClearCanvas()
    {
      m_progressTokens.Cancel();
      base.ClearCanvas();
    }

    protected async Task ShowProgressLater(string message, int delayMilliseconds, CancellationToken token)
    {
      // This check catches a cancel that lands after the delay has finished but before this
      // continuation runs; a cancel during the delay ends the task with an exception instead.
      await Task.Delay(delayMilliseconds, token);
      if (token.IsCancellationRequested)
      {
        return;
      }
      ShowProgress(message, m_busy, m_busyProgress);
    }

    protected void ShowProgress(string message, Color background, Color progressBar)
    {
      // An existing tray progress only has its message changed and refit, and the colours passed
      // in are ignored. A busy message shown over restore progress therefore keeps the restore
      // colours.
      if (m_canvas is StatusTrayProgress progress)
      {
        progress.SetMessageAndFit(message, Size);
        return;
      }

      ShowCanvas(new StatusTrayProgress(ProgressBarHeight, message, background, progressBar));
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      Theme theme = ThemeRegistry.ActiveTheme;

      BackgroundColor = theme.TrayColor;
      m_restore = theme.MessageRestoreColor;
      // The progress bar colours are derived from the message colours by AdjustByTheme, using the
      // theme's appearance.
      m_restoreProgress = m_restore.AdjustByTheme(theme.Appearance, 0.7f);
      m_busy = theme.MessageBusyColor;
      m_busyProgress = m_busy.AdjustByTheme(theme.Appearance, 0.7f);
    }
    
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Free any other managed objects here.
        m_progressTokens.Dispose();
      }
      
      base.Dispose(disposing);
    }
  }
}
