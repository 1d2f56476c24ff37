/*
 * Shows package-restore progress on the status bar, or writes each message to the command line
 * when RhinoCode reports to the console. The meter position is not taken from the report. A
 * counter starts at 50, the first report opens the meter, and each later report steps it by one. A
 * complete report hides the meter and resets the counter.
 */
using Eto.Forms;
using RhinoCodePlatform.PriviZa.Editor;
using Rhino.Runtime.Code;
using Rhino.UI;

namespace RhinoCodePlatform.PriviZa.Languages
{
  public class RhinoProgressBarRestoreReporter : ProgressReporter
  {
    private const int START = 50;
    private const int END = 100;

    private int _offset = START;
    public RhinoProgressBarRestoreReporter() : base(false) { }

    private static readonly string s_defaultMessage = Localization.LocalizeString(@"Restoring Script Packages", 31);
    public override void Report(ProgressReport report)
    {
      if (IsSuppressed(report))
        return;

      if (RhinoCode.ReportProgressToConsole)
      {
        Rhino.RhinoApp.WriteLine(report.Message);
        return;
      }

      // UI work runs through Invoke and is skipped when no Eto application exists.
      Application.Instance?.Invoke(() =>
      {
        if (report.IsComplete)
        {
          _offset = START;
          StatusBar.HideProgressMeter();
          return;
        }

        string message = string.IsNullOrWhiteSpace(report.Message) ? s_defaultMessage : report.Message;
        if (START == _offset)
          StatusBar.ShowProgressMeter(0, END, message, true, false);
        else
          StatusBar.UpdateProgressMeter(message, _offset, true);
        Application.Instance.RunIteration();
        _offset++;
        // The counter stops at END: after 50 reports it reads 100 and stays there.
        _offset = _offset >= END ? END : _offset;
      });
    }
  }
}
