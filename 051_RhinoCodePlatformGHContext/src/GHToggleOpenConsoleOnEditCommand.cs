/*
 * Keeps an editor toggle command in step with the general option that decides whether the terminal
 * tray opens when the script editor opens. Bind hooks OnModelChanged to that option, so model
 * changes set Mode. Switch goes the other way: it writes the requested mode into the model and
 * applies it, and reports failures instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodePlatform.GH.Context
{
    #region GHToggleOpenConsoleOnEditCommand

    /// <summary>
    /// Rhino command for toggling the terminal-on-editor-open flag 
    /// </summary>
    [CommandIdentity("gh1Editor.openConsoleOnEdit")]
    public class GHToggleOpenConsoleOnEditCommand : EditorToggleCommand<ScriptEditorVM>
    {
        public GHToggleOpenConsoleOnEditCommand() : base(false)
        {
            Title = "Show Terminal Tray On Open";
            Description = "Open terminal tray when editor is opened";
            // The command is always enabled; the toggle is never disabled from here.
            CanExecute = true;
        }

        public override void Bind(ScriptEditorVM editor)
        {
            // The base binding runs first, then the model-change handler is attached for the
            // OpenConsoleOnEdit property only.
            base.Bind(editor);

            // updated from the model
            Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, nameof(GHGeneralOptionsVM.OpenConsoleOnEdit));
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            try
            {
                // When the editor is hidden, the call changes nothing and the stored option keeps
                // its value.
                if (m_editor.Visible)
                {
                    // set model and apply it
                    m_editor.Options.GeneralOptionsAspect.OpenConsoleOnEditAspect.Value = mode;
                    // The value is set before ApplyChanges so the applied options include the new
                    // flag.
                    m_editor.Options.GeneralOptionsAspect.ApplyChanges();
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error toggling gh terminal-on-open | {e}");
                // The error is both logged and shown in the editor under m_msgId; the returned
                // task still completes normally, so callers never see the exception.
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_editor.Options.GeneralOptionsAspect.OpenConsoleOnEdit;
        }

        protected override string GetErrorMessage() => "Error Toggling Terminal Tray On Open";
    }
    #endregion
}
