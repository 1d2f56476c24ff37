/*
 * Ties an editor toggle to the general option that recomputes the Grasshopper definition when the
 * script is saved. Bind links OnModelChanged to that option, so Mode follows the stored value.
 * Switch copies the requested mode into the option and applies it, all synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodePlatform.GH.Context;

[CommandIdentity("gh1Editor.recomputeOnSave")]
public class ToggleReComputeOnSaveCommand : EditorToggleCommand<ScriptEditorVM>
{
    public ToggleReComputeOnSaveCommand() : base(false)
    {
        Title = "Recompute On Save";
        Description = "Recompute GH definition when changes to script are saved";
        CanExecute = true;
    }

    public override void Bind(ScriptEditorVM editor)
    {
        base.Bind(editor);
        // The name passed here must be the option's property name, "ReComputeOnSave", for the
        // model binding to reach OnModelChanged.
        Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, "ReComputeOnSave");
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
        try
        {
            // A hidden editor leaves the option untouched, yet the method still reports
            // completion.
            if(m_editor.Visible)
            {
                // The aspect is assigned first so that ApplyChanges commits the new recompute
                // setting.
                m_editor.Options.GeneralOptionsAspect.ReComputeOnSaveAspect.Value = mode;
                m_editor.Options.GeneralOptionsAspect.ApplyChanges();
            }
        }
        catch(Exception e)
        {
            Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error toggling gh recompute-on-save | {e}");
            // Errors are logged and shown in the editor's message list, and the caller still
            // receives a completed task.
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return Task.CompletedTask;
    }

    protected virtual void OnModelChanged() => Mode = m_editor.Options.GeneralOptionsAspect.ReComputeOnSave;

    protected override string GetErrorMessage() => "Error Toggling Recompute On Save";
}
