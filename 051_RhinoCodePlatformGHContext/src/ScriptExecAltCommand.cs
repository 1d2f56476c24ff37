/*
 * Provides an alternate run command for the script editor that switches between a breakpoint-free
 * run and a debug run by whether the current code can be debugged. Bind hooks OnModelChanged to
 * running, debug-capability and preview changes to refresh enablement and labels. Execute reads
 * the same CanDebug flag to pick the build kind.
 */
using System.ComponentModel;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.GH.Context;

[CommandIdentity("editor.runCodeAlt", CommandExposure.Visible)]
public class ScriptExecAltCommand : EditorCommand<ScriptEditorVM>
{
  /// <summary>
  /// OnModelChanged uses the run triple when debugging is available, otherwise the debug triple.
  /// </summary>
  protected readonly string m_runId = "editor.runCode";
  protected readonly string m_runTitle = "Run Without Debugging";
  protected readonly string m_runDesc = "Run script without stopping at breakpoints";
  protected readonly string m_dbgId = "editor.debugCode";
  protected readonly string m_dbgTitle = "Debug";
  protected readonly string m_dbgDesc = "Debug script";

  public override void Bind(ScriptEditorVM editor)
  {
    base.Bind(editor);
    Bind (OnModelChanged, (INotifier) m_editor.Codes, nameof (m_editor.Codes.IsRunning));
    Bind (OnModelChanged, (INotifier) m_editor.Codes, nameof (m_editor.Codes.CanDebug));
    Bind (OnModelChanged, (INotifier) m_editor.Preview, nameof (m_editor.Preview.Previewing));
  }

  public override async Task Execute(CancellationToken token)
  {
    // With debugging available this runs without breakpoints; otherwise it does a plain
    // compile-and-run.
    var buildKind = m_editor.Codes.CanDebug ? BuildKind.CompileRunNoDebug : BuildKind.CompileRun;
    try
    {
      await m_editor.ExecuteCode(buildKind);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error running-alt gh script ({buildKind}) | {ex}");
      // Failures are logged and shown as an editor error instead of propagating.
      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected virtual void OnModelChanged()
  {
    // The command is disabled while code runs or previews, with no current item, or when that item
    // can neither run nor debug.
    if (m_editor.Codes.IsRunning                        || 
        m_editor.Preview.Previewing                     || 
        !m_editor.Codes.TryGetCurrent(out var csItem)   || 
        !(csItem.CanRun || csItem.CanDebug))
    {
      CanExecute = false;
    }
    else 
    {
      CanExecute = true;
    }
    var isDebug = m_editor.Codes.CanDebug;
    Id          = isDebug ? m_runId    : m_dbgId;
    Title       = isDebug ? m_runTitle : m_dbgTitle;
    Description = isDebug ? m_runDesc  : m_dbgDesc;
  }

  protected override string GetErrorMessage() => "Error Running Script";
}
