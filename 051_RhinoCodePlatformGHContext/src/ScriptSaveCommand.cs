/*
 * Saves the editor's current script and then runs follow-up steps chosen by general options:
 * writing the code when it is stored on writable storage, saving the script object, recomputing in
 * debug mode, and hiding the editor. Binding watches the CloseEditorOnSave option, so the
 * command's enabled state is re-evaluated when that option changes. Errors are logged and shown as
 * an editor error message rather than rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Events;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Commands.Mini;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodePlatform.GH.Context;

public class ScriptSaveCommand : CodeSaveCommand<ScriptEditorVM>
{
    public ScriptSaveCommand() : base()
    {
        Title = "Save";
        Description = "Save script";
    }

    public override void Bind(ScriptEditorVM editor)
    {
        base.Bind(editor);
        // Re-runs OnModelChanged when CloseEditorOnSave changes, because that option by itself can
        // enable the command.
        Bind(OnModelChanged, m_editor.Options.GeneralOptionsAspect, "CloseEditorOnSave");
    }

    public override Task Execute(CancellationToken token)
    {
        try
        {
            if (m_editor.Codes.TryGetCurrent(out Code code))
            {
                // Only code that is already stored on writable storage is written, but the
                // option-driven steps below run either way.
                if (code.StoredStatus == StorageStatus.Stored && code.Storage.IsReadOnly == false)
                {
                    m_editor.ScriptObject.RecordScriptState("Save Script");
                    code.Store();
                   
                    m_editor.ScriptObject.ParamsCollect();
                }
            }

            if (m_editor.Options.GeneralOptionsAspect.SaveScriptAndDefinition)
            {
                m_editor.ScriptObject.Save();
            }
            
            if (m_editor.Options.GeneralOptionsAspect.ReComputeOnSave)
            {
                m_editor.ScriptObject.ReCompute(BuildKind.Debug);
            }

            if (m_editor.Options.GeneralOptionsAspect.CloseEditorOnSave)
            {
                // we have to hide the editor because other commands might still use the editor
                m_editor.Visible = false;
            }
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error saving gh script | {e}");
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        // All work runs synchronously, so a completed task is returned even after an error.
        return Task.CompletedTask;
    }

    protected override void OnModelChanged()
    {
        var canSave = (m_editor.Codes.TryGetCurrent(out ICodeItem code) && code.StoredStatus < StorageStatus.ReadOnly && code.ReadOnly is false);
        var canClose = m_editor.Options.GeneralOptionsAspect.CloseEditorOnSave;
        // Enabled when saving is possible or close-on-save is on; for example, read-only code with
        // CloseEditorOnSave true gives false || true, so the command still works and only hides
        // the editor.
        CanExecute = canSave || canClose;
    }

    protected override string GetErrorMessage()
    {
        return "Error Saving Script";
    }
}
