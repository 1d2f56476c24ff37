/*
 * Binds an editor toggle to the general option that saves both the script and the Grasshopper
 * definition. Bind connects OnModelChanged to that option so Mode mirrors it. Switch pushes a new
 * mode into the option and applies it, and any exception becomes a logged error plus an editor
 * message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodePlatform.GH.Context;

[CommandIdentity("gh1Editor.saveScriptAndDef")]
public class ToggleSaveScriptAndDefinitionCommand : EditorToggleCommand<ScriptEditorVM>
{
    public ToggleSaveScriptAndDefinitionCommand() : base(false)
    {
        Title = "Save Both Script and GH Definition";
        Description = "Save both script and Grasshopper definition when saving or running modified script.";
        CanExecute = true;
    }

    public override void Bind(ScriptEditorVM editor)
    {
        base.Bind(editor);
        // "SaveScriptAndDefinition" must name the option property exactly, otherwise Mode no
        // longer tracks changes to it.
        Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, "SaveScriptAndDefinition");
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
        try
        {
            // Nothing is written while the editor is not visible; the method then just returns a
            // finished task.
            if(m_editor.Visible)
            {
                // Assigning the aspect value before ApplyChanges means the apply step sees the
                // requested mode.
                m_editor.Options.GeneralOptionsAspect.SaveScriptAndDefinitionAspect.Value = mode;
                m_editor.Options.GeneralOptionsAspect.ApplyChanges();
            }
        }
        catch(Exception e)
        {
            Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error toggling gh save-both | {e}");
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Reading the option back, rather than trusting the last switch, keeps Mode correct when the
    /// option is changed elsewhere.
    /// </summary>
    protected virtual void OnModelChanged() => Mode = m_editor.Options.GeneralOptionsAspect.SaveScriptAndDefinition;

    protected override string GetErrorMessage() => "Error Toggling Save Both";
}
