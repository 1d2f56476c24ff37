/*
 * Presents two wrapped commands as one, forwarding Execute to whichever is active and copying that
 * command's Id, Title and Description. The active side is chosen by watching each wrapped
 * command's CanExecute. When the inactive one becomes executable, the switcher flips to it;
 * otherwise changes from the active one only update the switcher's own CanExecute. Failures from
 * the wrapped command are logged and pushed to the editor's message list.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class EditorCommandSwitcherCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected ICommand m_main;
    protected ICommand m_swap;
    /// <summary>
    /// Defaults to Main, the first enum member.
    /// </summary>
    protected Mode m_mode;

    protected enum Mode
    {
      Main,
      Swap
    }

    protected EditorCommandSwitcherCommand(ICommand runCmd, ICommand cancelCmd)
    {
      m_main = runCmd;
      m_swap = cancelCmd;
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind<bool>(v => SetCanExecuteFrom(Mode.Main, v), m_main, nameof(CanExecute));
      Bind<bool>(v => SetCanExecuteFrom(Mode.Swap, v), m_swap, nameof(CanExecute));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        switch (m_mode)
        {
          case Mode.Main:
            await m_main.Execute();
            break;
          case Mode.Swap:
            await m_swap.Execute();
            break;
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error executing {m_mode} command | {ex}");
        m_editor.Messages.Push(new Models.Message(m_msgId, GetErrorMessage(), Models.MessageKind.Error));
      }
    }

    protected virtual void OnModeChanged()
    {
      switch (m_mode)
      {
        case Mode.Main:
          Id = m_main.Id;
          Title = m_main.Title;
          Description = m_main.Description;
          break;
        case Mode.Swap:
          Id = m_swap.Id;
          Title = m_swap.Title;
          Description = m_swap.Description;
          break;
      }
    }
    
    protected void SetCanExecuteFrom(Mode from, bool canExecute)
    {
      switch (from)
      {
        case Mode.Main:
          // Example: in Swap mode, main reporting true switches back to Main. Main reporting false
          // while in Swap is ignored, since CanExecute is only copied when the report comes from
          // the active mode.
          if (Mode.Swap == m_mode && canExecute)
            SwitchToMain();
          else if (from == m_mode)
            CanExecute = canExecute;
          break;
        case Mode.Swap:
          if (m_mode == Mode.Main && canExecute)
            SwitchToSwap();
          else if (from == m_mode)
            CanExecute = canExecute;
          break;
      }
    }

    protected void SwitchToMain()
    {
      m_mode = Mode.Main;
      // Pulls the new side's current CanExecute so that availability matches the command now being
      // shown.
      CanExecute = m_main.CanExecute;
      OnModeChanged();
    }

    protected void SwitchToSwap()
    {
      m_mode = Mode.Swap;
      CanExecute = m_swap.CanExecute;
      OnModeChanged();
    }
  }
}
