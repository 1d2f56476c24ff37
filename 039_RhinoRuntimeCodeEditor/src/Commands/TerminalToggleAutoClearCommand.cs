/*
 * Toggles whether the terminal is cleared automatically, a setting stored on the codes aspect. The
 * toggle is available only when codes are open and no preview is showing.
 */
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TerminalToggleAutoClearCommand<TEditor> : EditorToggleCommand<TEditor>
    where TEditor : IEditor
  {
    protected TerminalToggleAutoClearCommand()
    : base(false)
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.AutoClearTerminal));
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
    }

    protected override bool NextMode() => Mode;

    public override Task Switch(bool mode, CancellationToken token)
    {
      m_editor.Codes.AutoClearTerminal = mode;
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // Mode holds the negation of AutoClearTerminal. So the value NextMode returns is the
      // opposite of the current setting: for example, true when auto-clear is off.
      Mode = !m_editor.Codes.AutoClearTerminal;
      CanExecute = !m_editor.Preview.IsViewing && m_editor.Codes.HasCodes;
    }
  }
}
