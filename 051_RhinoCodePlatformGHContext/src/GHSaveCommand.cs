/*
 * Saves edits to the editor's first code item back to its storage, then, depending on the editor's
 * general options, saves the whole script, recomputes it and hides the editor. The command's
 * enabled state is recomputed by OnModelChanged, which Bind hooks to the CloseEditorOnSave option.
 */
using System.Threading.Tasks;
using RhinoCodePlatform.GH.Context;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Commands.Mini;

namespace RhinoCodePlatform.GH.Context
{
    /// <summary>
    /// Defines a simple editor command to save the current edit item code changes.
    /// </summary>
    public class GHSaveCommand : CodeSaveCommand<ScriptEditorVM>
    {
        public GHSaveCommand() : base()
        {
            this.Title = "Save";
            this.Description = "Save script";
        }

        public override void Bind(ScriptEditorVM editor)
        {
            base.Bind(editor);

            // Bind re-evaluates enablement through OnModelChanged, tied to the CloseEditorOnSave
            // option; it reads m_editor, so base.Bind must run first.
            this.Bind( OnModelChanged, m_editor.Options.GeneralOptionsAspect, "CloseEditorOnSave" );
        }

      public override Task Execute(System.Threading.CancellationToken token)
      {
        try
        {
          // Save Code Changes
          if (m_editor.Codes.TryGet(0, out Code code))
          {
            // Only code whose status is exactly Stored and whose storage accepts writes is saved;
            // the script state is recorded before Store, then ParamsCollect runs on the saved
            // code.
            if(code.StoredStatus == StorageStatus.Stored && !code.Storage.IsReadOnly)
            {
              m_editor.ScriptObject.RecordScriptState("Save Script");
              code.Store();
              m_editor.ScriptObject.ParamsCollect();
            }
          }

          // Save Script if needed
          if (m_editor.Options.GeneralOptionsAspect.SaveScriptAndDefinition)
          {
            m_editor.ScriptObject.Save();
          }

          // ReCompute entire script if needed
          if (m_editor.Options.GeneralOptionsAspect.ReComputeOnSave)
          {
            // default(BuildKind) is the enum's zero value.
            m_editor.ScriptObject.ReCompute( default(BuildKind) );
          }

          // Close the script editor if needed
          if (m_editor.Options.GeneralOptionsAspect.CloseEditorOnSave)
          {
            m_editor.Visible = false; 
          }
        }
        catch (System.Exception ex)
        {
          // An exception in any step skips all later steps; it is logged and shown as an error
          // message.
          RhinoCode.Logger.Error($"Error saving gh script | {ex}");
          m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return Task.CompletedTask;
      }

      protected override void OnModelChanged()
      {
        var closeEditorOnSave = m_editor.Options.GeneralOptionsAspect.CloseEditorOnSave;
        if (m_editor.Codes.TryGetCurrent(out RhinoCodeEditor.Aspects.CodeItem codeItem))
        {
          // Enabled for edits only when the current item is the writable main code (index 0) and
          // ranks below UpToDate.
          var codeFlagged = codeItem.StoredStatus < StorageStatus.UpToDate && !codeItem.ReadOnly;
          codeFlagged &= m_editor.Codes.TryGet(0, out Code mainCode) && codeItem.Code == mainCode;
          // With CloseEditorOnSave on, the command stays enabled even when nothing needs saving.
          CanExecute = codeFlagged || closeEditorOnSave;
        }
        else
        {
          CanExecute = closeEditorOnSave;
        }
      }

      protected override string GetErrorMessage()
      {
        return "Error Saving Script";
      }
    }
}
