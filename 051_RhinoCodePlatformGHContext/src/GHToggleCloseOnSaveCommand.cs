/*
 * Keeps an editor toggle command in step with the general option that closes the editor on save.
 * Bind ties OnModelChanged to the CloseEditorOnSave property so Mode follows the stored value, and
 * Switch writes a chosen mode into that option.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace RhinoCodePlatform.GH.Context
{
  [CommandIdentity("gh1Editor.closeOnSave", default(CommandExposure))]

  public class GHToggleCloseOnSaveCommand : EditorToggleCommand<ScriptEditorVM>
  {
    public GHToggleCloseOnSaveCommand()
      : base(false)
    {
      Title = "Close Editor On Save";
      Description = "Close editor when changes to script are saved";
      CanExecute = true;
    }

    public override void Bind(ScriptEditorVM editor)
    {
      base.Bind(editor);

      base.Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, nameof(GHGeneralOptionsVM.CloseEditorOnSave));
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
      try
      {
        // With the editor hidden, the option is left as it is and the task still completes.
        if (m_editor.Visible)
        {
          m_editor.Options.GeneralOptionsAspect.CloseEditorOnSaveAspect.Value = mode;
          // Mode is not set here; it changes only through OnModelChanged.
          m_editor.Options.GeneralOptionsAspect.ApplyChanges();
        }

      }
      catch (Exception e)
      {
        // Errors never escape: they are logged with the full exception and pushed to the editor's
        // messages under m_msgId.
        RhinoCode.Logger.Error($"Error toggling gh close-on-save | {e}");

        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      Mode = m_editor.Options.GeneralOptionsAspect.CloseEditorOnSave;
    }

    protected override string GetErrorMessage()
    {
      return "Error Toggling Close Editor On Save";
    }
  }

}
