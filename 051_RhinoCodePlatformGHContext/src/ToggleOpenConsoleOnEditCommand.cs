/*
 * Exposes an editor on/off command tied to the general option that opens the terminal tray when
 * the editor opens. Bind subscribes to changes of that option so Mode follows the stored value.
 * Switch writes a requested mode back to the option and applies it, reporting any failure as an
 * editor message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context;

[CommandIdentity("gh1Editor.openConsoleOnEdit", default(CommandExposure))]
public class ToggleOpenConsoleOnEditCommand : EditorToggleCommand<ScriptEditorVM>
{
    #region Constructors

    public ToggleOpenConsoleOnEditCommand() : base(false)
    {
        Title = "Show Terminal Tray On Open";
        Description = "Open terminal tray when editor is opened";
        CanExecute = true;
    }

    #endregion

    #region Overrides

    public override void Bind(ScriptEditorVM editor)
    {
        base.Bind(editor);
        // Reruns OnModelChanged whenever OpenConsoleOnEdit changes on the general options aspect,
        // so Mode stays in step with the stored option.
        base.Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, nameof(ScriptEditorGeneralOptions.OpenConsoleOnEdit));
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
        try
        {
            // When the editor is not visible, the request is ignored, the option keeps its value
            // and the task still completes.
            if (m_editor.Visible)
            {
                m_editor.Options.GeneralOptionsAspect.OpenConsoleOnEditAspect.Value = mode;
                m_editor.Options.GeneralOptionsAspect.ApplyChanges();
            }
        }
        catch (Exception e)
        {
            // Failures are logged with the full exception text and shown to the user as a short
            // error message under m_msgId.
            RhinoCode.Logger.Error($"Error toggling gh terminal-on-open | {e}");
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
        return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
        Mode = m_editor.Options.GeneralOptionsAspect.OpenConsoleOnEdit;
    }

    protected override string GetErrorMessage()
    {
        return "Error Toggling Terminal Tray On Open";
    }

    #endregion
}
