/*
 * Keeps a boolean editor toggle in step with the close-on-save general option, in both directions.
 * Bind hooks OnModelChanged to that option so Mode follows it. Switch writes the chosen mode back
 * into the option and applies it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodePlatform.GH.Context;

[CommandIdentity("gh1Editor.closeOnSave")]
public class ToggleCloseOnSaveCommand : EditorToggleCommand<ScriptEditorVM>
{
    public ToggleCloseOnSaveCommand() : base(false)
    {
        Title = "Close Editor On Save";
        Description = "Close editor when changes to script are saved";
        CanExecute = true;
    }

    public override void Bind(ScriptEditorVM editor)
    {
        base.Bind(editor);
        // The property name string must match the option's name, or OnModelChanged is not tied to
        // changes of that option.
        Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, "CloseEditorOnSave");
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
        try
        {
            // When the editor is hidden, the switch changes nothing and still returns a completed
            // task.
            if(m_editor.Visible)
            {
                // The value is set before ApplyChanges so the applied options carry the new mode.
                m_editor.Options.GeneralOptionsAspect.CloseEditorOnSaveAspect.Value = mode;
                m_editor.Options.GeneralOptionsAspect.ApplyChanges();
            }
        }
        catch(Exception e)
        {
            // The failure is logged and pushed as an error message under this command's message id
            // instead of being rethrown.
            Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error toggling gh close-on-save | {e}");
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return Task.CompletedTask;
    }

    protected virtual void OnModelChanged() => Mode = m_editor.Options.GeneralOptionsAspect.CloseEditorOnSave;

    protected override string GetErrorMessage() => "Error Toggling Close Editor On Save";
}
