/*
 * Provides the editor's alternate run command, mirroring the primary one: when the current code
 * can be debugged it runs without breakpoints, otherwise it debugs. Bind ties OnModelChanged to
 * running, debug-capability and preview changes, which recompute the enabled state and the id,
 * title and description; Execute picks the build kind from the same flag.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodePlatform.GH.Context;
/// <summary>
/// The exec alt command aka "Run Now"
/// </summary>
[CommandIdentity("editor.runCodeAlt")]
public class GHExecAltCommand : EditorCommand<ScriptEditorVM>
{
    protected readonly string m_runId = "editor.runCode";
    protected readonly string m_runTitle = "Run Without Debugging";
    protected readonly string m_runDesc = "Run script without stopping at breakpoints";

    protected readonly string m_dbgId = "editor.debugCode";
    protected readonly string m_dbgTitle = "Debug";
    protected readonly string m_dbgDesc = "Debug script";

    public override void Bind(ScriptEditorVM editor)
    {
        base.Bind(editor);

        Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.IsRunning));
        Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.CanDebug));
        Bind(OnModelChanged, editor.Preview, nameof(editor.Preview.IsViewing));
    }

    public override async Task Execute(System.Threading.CancellationToken token)
    {
        // A true CanDebug gives a plain run and a false one gives a debug build, matching the
        // labels OnModelChanged sets.
        var kind = m_editor.Codes.CanDebug ? BuildKind.Run : BuildKind.Debug;
        try
        {
            await m_editor.ExecuteCode(kind);
        }
        catch (Exception error)
        {
            RhinoCode.Logger.Error($"Error running-alt gh script ({kind}) | {error}");
            // The text comes from GetErrorMessage, so subclasses can override what the user sees.
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
    }

    protected virtual void OnModelChanged()
    {
        // can we run or just preview? 
        if (!m_editor.Codes.IsRunning
            && !m_editor.Preview.IsViewing
            && m_editor.Codes.TryGetCurrent(out Code current))
        {
            // This is reached only when nothing is running, no preview is shown and a current code
            // exists.
            CanExecute = current.CanRun || current.CanDebug;
        }
        else
        {
            CanExecute = false;
        }

        // debug or run?
        var debug = m_editor.Codes.CanDebug;
        Id = debug ? m_runId : m_dbgId;
        Title = debug ? m_runTitle : m_dbgTitle;
        Description = debug ? m_runDesc : m_dbgDesc;
    }
    
    protected override string GetErrorMessage()
    {
        return "Error Running Script";
    }
}
