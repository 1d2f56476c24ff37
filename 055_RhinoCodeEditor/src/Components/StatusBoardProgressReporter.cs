/*
 * Progress reporters that push onto a MessageStack with a fixed default message. After each push
 * they run one UI loop iteration on the UI thread, so the status board can repaint while work is
 * still running. The restore variant also moves every report onto the UI thread.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Components
{
  public class StatusBoardProgressReporter : MessageStackProgressReporter
  {
    protected readonly string m_defaultMsg;

    public StatusBoardProgressReporter(MessageStack messages, ProgressMessageKind kind, string defaultMessage)
      : base(messages, kind)
    {
      m_defaultMsg = defaultMessage;
    }

    protected override string GetDefaultMessage() => m_defaultMsg;

    protected override void PushMessage(Message message)
    {
      base.PushMessage(message);

      // Invoke waits for the iteration, so pending UI events are processed before the pushing
      // caller continues.
      Application.Instance.Invoke(() =>
      {
        Application.Instance.RunIteration();
      });
    }
  }

  public class StatusBoardRestoreProgressReporter : MessageStackRestoreProgressReporter
  {
    protected readonly string m_defaultMsg;

    public StatusBoardRestoreProgressReporter(MessageStack messages, string defaultMessage, int delayMilliseconds = 0)
      : base(messages, delayMilliseconds)
    {
      m_defaultMsg = defaultMessage;
    }

    public override void Report(Rhino.Runtime.Code.ProgressReport report)
    {
      Application.Instance.Invoke(() =>
      {
        base.Report(report);
      });
    }

    protected override string GetDefaultMessage() => m_defaultMsg;

    protected override void PushMessage(Message message)
    {
      base.PushMessage(message);

      Application.Instance.Invoke(() =>
      {
        Application.Instance.RunIteration();
      });
    }
  }
}
