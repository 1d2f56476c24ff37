/*
 * Toggles line-by-line capture of terminal output. It tracks the debug controls' breakpoints so
 * that the toggle is disabled while the current code has breakpoints that break. m_controls keeps
 * the controls whose Breakpoints.Changed event is hooked, so the handler can be moved when
 * DebugControls is replaced.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution.Debugging;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TerminalToggleCaptureLineByLineCommand<TEditor> : EditorToggleCommand<TEditor>
    where TEditor : IEditor
  {
    protected IDebugControls m_controls;

    protected TerminalToggleCaptureLineByLineCommand()
    : base(false)
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasDebugControls));
      Bind(OnModelChanged, editor.Terminal, nameof(ITerminalAspect.CaptureOutputLineByLine));
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
      Bind<IDebugControls>(c => OnControlsChanged(c), editor.Codes, nameof(ICodesAspect.DebugControls));
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
      m_editor.Terminal.CaptureOutputLineByLine = mode;
      return Task.CompletedTask;
    }

    protected virtual void OnControlsChanged(IDebugControls controls)
    {
      // The old controls are unhooked first, so a replaced set no longer calls OnModelChanged
      // through OnBreakpointsChanged.
      if (null != m_controls) m_controls.Breakpoints.Changed -= OnBreakpointsChanged;
      m_controls = controls;
      if (null != m_controls) m_controls.Breakpoints.Changed += OnBreakpointsChanged;
    }

    protected void OnBreakpointsChanged(DebugBreakpointSet breakpoints)
    {
      OnModelChanged();
    }

    protected virtual void OnModelChanged()
    {
      var codes = m_editor.Codes;

      Mode = m_editor.Terminal.CaptureOutputLineByLine;
      // If DebugControls is null, the null-conditional chain yields null, and null == false is
      // false. In that case the command is disabled, not enabled. Any breaking breakpoint in the
      // current code also disables it.
      CanExecute = !m_editor.Preview.IsViewing &&
        codes.TryGetCurrent(out ICodeItem current) &&
        codes.DebugControls?.Breakpoints.WhereBreaks(current.Code).Any() == false;
    }
  }
}
