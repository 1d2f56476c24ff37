/*
 * A control board that turns status messages into canvases. Progress messages become thin busy
 * bars. Code errors and plain messages become StatusBoardMessage canvases that carry the current
 * inspect and dismiss commands and the theme. When either command changes, the new value is pushed
 * into the current message canvas if its type matches, a property change is raised and the board
 * repaints.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public abstract class StatusBoard : ControlBoard
  {
    protected ICommand m_inspectCmd;
    protected ICommand m_dismissCmd;

    public BindableBinding<StatusBoard, ICommand> InspectCommandBinding =>
      new BindableBinding<StatusBoard, ICommand>(this, Binding.Property<ICommand>(nameof(InspectCommand)));

    public ICommand InspectCommand
    {
      get => m_inspectCmd;
      set
      {
        // The same-reference check skips the canvas update, notification and repaint when a
        // binding reassigns the current command.
        if (m_inspectCmd == value)
          return;

        m_inspectCmd = value;

        InspectCommandChanged();
      }
    }

    public BindableBinding<StatusBoard, ICommand> DismissCommandBinding =>
      new BindableBinding<StatusBoard, ICommand>(this, Binding.Property<ICommand>(nameof(DismissCommand)));

    public ICommand DismissCommand
    {
      get => m_dismissCmd;
      set
      {
        if (m_dismissCmd == value)
          return;

        m_dismissCmd = value;

        OnDismissCommandChanged();
      }
    }

    public StatusBoard()
    {
      // Show width-wide progress bars
      ProgressBarLocation = ControlBoardLocation.Top;
      ProgressBarHeight = 2;

      // Show rounded corner messages
      MessageBarLocation = ControlBoardLocation.Top;
      MessageBarHeight = -1;
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      BackgroundColor = Theme.StatusTrayColor;
    }

    protected void InspectCommandChanged()
    {
      // Only a StatusBoardMessage canvas holds an inspect command. Other canvases, such as the
      // busy bar, are left unchanged.
      if (m_canvas is StatusBoardMessage msgCanvas)
      {
        msgCanvas.InspectCommand = m_inspectCmd;
      }

      OnPropertyChanged(nameof(InspectCommand));
      Invalidate();
    }

    protected void OnDismissCommandChanged()
    {
      // This also matches StatusBoardMessage, since it derives from ControlBoardActionMessage.
      if (m_canvas is ControlBoardActionMessage msgCanvas)
      {
        msgCanvas.Command = m_dismissCmd;
      }

      OnPropertyChanged(nameof(DismissCommand));
      Invalidate();
    }

    protected override ControlBoardCanvas CreateMessageCanvas(CodeErrorMessage message) =>
      CreateMessageCanvas((Message)message);

    protected override ControlBoardCanvas CreateMessageCanvas(ProgressMessage message) =>
      new StatusBoardBusyProgressBar(
        Theme.GetMessageColor(message.ProgressKind),
        message.Text)
      {
        Theme = Theme
      };

    protected override ControlBoardCanvas CreateMessageCanvas(Message message) =>
      new StatusBoardMessage(this, message.Kind, message.Text)
      {
        InspectCommand = m_inspectCmd,
        Command = m_dismissCmd,
        Theme = Theme
      };
  }
}
