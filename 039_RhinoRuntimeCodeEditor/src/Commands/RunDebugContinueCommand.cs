/*
 * Shows one of three wrapped commands, preferring continue, then debug, then run, and mirrors the
 * chosen one's Id, titles, description and availability. Whenever any wrapped command's CanExecute
 * changes, the mode is recomputed. Text changes on a command are copied only if that command is
 * the current one. Execute forwards to the current command without extra error handling.
 */
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class RunDebugContinueCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected Mode m_mode;

    protected IEditorCommand m_runCmd;
    protected IEditorCommand m_debugCmd;
    protected IEditorCommand m_continueCmd;

    protected enum Mode
    {
      Run,
      Debug,
      Continue
    }

    protected RunDebugContinueCommand(IEditorCommand runCommand, IEditorCommand debugCommand, IEditorCommand continueCommand)
    {
      m_runCmd = runCommand;
      m_debugCmd = debugCommand;
      m_continueCmd = continueCommand;
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      BindCommand(Mode.Run, m_runCmd);
      BindCommand(Mode.Debug, m_debugCmd);
      BindCommand(Mode.Continue, m_continueCmd);
    }

    public override Task Execute(CancellationToken token)
    {
      return GetCurrentCommand().Execute();
    }

    protected void BindCommand(Mode mode, IEditorCommand command)
    {
      Bind(() => OnCommandChanged(mode), command, nameof(ICommand.Id));
      Bind(() => OnCommandChanged(mode), command, nameof(ICommand.Title));
      Bind(() => OnCommandChanged(mode), command, nameof(ICommand.Description));
      Bind(OnModelChanged, command, nameof(CanExecute));
    }

    protected void OnModelChanged()
    {
      // Example: debug and continue both executable gives Continue, and only debug gives Debug.
      // Neither gives Run, even if run itself cannot execute.
      m_mode = m_continueCmd.CanExecute ? Mode.Continue : m_debugCmd.CanExecute ? Mode.Debug : Mode.Run;
      OnCommandChanged(m_mode);
    }

    protected void OnCommandChanged(Mode mode)
    {
      // Ignores updates from commands not currently shown, so an inactive command cannot overwrite
      // the displayed title.
      if (mode != m_mode)
        return;

      var cmd = GetCurrentCommand();
      Id = cmd.Id;
      Title = cmd.Title;
      LongTitle = cmd.LongTitle;
      Description = cmd.Description;
      CanExecute = cmd.CanExecute;
    }

    protected IEditorCommand GetCurrentCommand()
    {
      switch (m_mode)
      {
        case Mode.Continue:
          return m_continueCmd;
        case Mode.Debug:
          return m_debugCmd;
        case Mode.Run:
        default:
          return m_runCmd;
      }
    }

    protected override string GetErrorMessage()
    {
      return string.Empty;
    }
  }
}
