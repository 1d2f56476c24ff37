/*
 * Editor view model for a Grasshopper script object. It hands the mini editor base
 * Grasshopper-specific command, options, code and menu models, then drives closing and running
 * through the script object. Closing asks whether to save, stores or reverts expired code, hides
 * the editor and recomputes in release mode. Running stores expired writable code, then locks,
 * restores and recomputes the current item.
 */
using System;
using System.Threading.Tasks;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context
{
  public abstract class ScriptEditorVM :
  MiniEditorVM<GHCommandsVM, EditorLanguagesVM, EditorActionsVM, GHOptionsVM, GHCodesVM, GHMenuBarVM, EditorPromptsVM, EditorSearchVM, EditorTemplatesVM, EditorExamplesVM, EditorHelpVM, EditorTerminalVM, EditorProblemsVM, EditorBreakpointsVM, EditorVariablesVM, EditorWatchVM, EditorCallStackVM, EditorHelpCardVM>
  {
    #region Fields
    /// <summary>
    /// The script object that receives state recording, parameter collection and recompute calls
    /// from closing and running.
    /// </summary>
    public IScriptObject ScriptObject { get; }
    #endregion

    #region Constructors
    public ScriptEditorVM(IScriptObject so, LaunchConfigs configs, EditorLanguagesVM languages,GHOptionsVM options, GHMenuBarVM menus, EditorTemplatesVM templates) :
    base
    (
      configs,
      languages,
      new EditorActionsVM(),
      options,
      new GHCodesVM(so, configs),
      menus,
      new EditorPromptsVM(configs),
      new EditorSearchVM(),
      templates,
      new EditorExamplesVM(),
      new EditorHelpVM(),
      new EditorTerminalVM(),
      new EditorProblemsVM(),
      new EditorBreakpointsVM(),
      new EditorVariablesVM(),
      new EditorWatchVM(),
      new EditorCallStackVM(),
      new EditorHelpCardVM()
    )
    {
      ScriptObject = so;
      m_commands.Register(new GHImportFromCommand());
      m_commands.Register(new GHToggleCloseOnSaveCommand());
      m_commands.Register(new GHToggleReComputeOnSaveCommand());
      m_commands.Register(new GHToggleSaveScriptAndDefinitionCommand());
      m_commands.Register(new GHToggleOpenConsoleOnEditCommand());
      m_codes.PrefixContextId = true; // Grasshopper code items prefixed by id.
      m_codes.RunContext.TrackContextId = true; // Tracking for SmartPSet currently.
    }
    #endregion

    #region Methods
    public async Task<QuestionResponse> PromptClose()
    {
      try
      {
        // Prompt only when item 0 exists, its stored status ranks below ReadOnly and the item is
        // not read-only; otherwise the editor just hides and reports Yes.
        if (m_codes.TryGet(0, out RhinoCodeEditor.Aspects.CodeItem item) && item.StoredStatus < StorageStatus.ReadOnly && !item.ReadOnly)
        {
          var code = item.Code;
          // Only expired code is stored on Yes or reverted on No; unchanged code is left alone,
          // though both answers still recompute.
          var expired = StorageStatus.Expired == item.StoredStatus;
          var response = await m_prompts.PromptQuestionAsync("Do you want to save script before closing?", Title, true, true);
          switch (response)
          {
            case QuestionResponse.Yes: // For `GH`, `Yes` means save definition...
              if (expired)
              {
                ScriptObject.RecordScriptState("Save Script");
                code.Store();
              }
              Visible = false; // Better to close editor immediately.
              // Parameters are collected only on the save path, after any store and before the
              // release recompute.
              ScriptObject.ParamsCollect();
              await ScriptObject.ReCompute(BuildKind.Release);
              break;
            case QuestionResponse.No: // For `GH`, `No` means discard changes...
              if (expired)
              {
                code.Revert();
              }
              Visible = false; // Better to close editor immediately.
              await ScriptObject.ReCompute(BuildKind.Release);
              break;
            case QuestionResponse.Cancel:
              // Do nothing.
              break;
          }
          // Cancel is returned without hiding, so the caller knows the editor stays open.
          return response;
        }
        // Close without storing as the code is not yet stored...
        else
        {
          Visible = false; // Better to close editor immediately.
          return QuestionResponse.Yes;
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error closing gh1 editor | {e}");
        m_messages.Push(new Message(m_errId, "Error Closing Editor", MessageKind.Error));
      }

      // Reached only after an exception was logged and pushed as an error message, so the close
      // reports Cancel.
      return QuestionResponse.Cancel;
    }
    /// <summary>
    /// GH1 scripts always record - though only the script object.
    /// </summary>
    public async Task ExecuteCode(BuildKind kind)
    {
      if (Codes.TryGetCurrent(out RhinoCodeEditor.Aspects.CodeItem item))
      {
        // The save step needs a current item with writable storage whose status is Expired; the
        // script state is recorded and parameters collected before the code is stored.
        if (item.Code.HasStorage && !item.Code.Storage.IsReadOnly && StorageStatus.Expired == item.StoredStatus)
        {
          ScriptObject.RecordScriptState("Save && Run Script");
          ScriptObject.ParamsCollect();
          item.Code.Store();
        }
      }

      try
      {
        // Ending the lock in the finally block releases it even when restore or recompute throws.
        Codes.BeginLock(kind, item);
        // We store the content before executing the script for GH1.
        await Codes.Restore(item);
        await ScriptObject.ReCompute(kind);
      }
      finally
      {
        Codes.EndLock(kind, item);
      }
    }
    #endregion

    #region Commands
    protected override GHCommandsVM CreateCommands() => new GHCommandsVM(this);
    #endregion

    #region I/O

    public override void Read(IReader reader)
    {
      // Only options and variables are read back, so problems written below are not restored on
      // read.
      reader.TryRead("options", m_options);
      reader.TryRead("variables", m_variables);
    }
    public override void Write(IWriter writer)
    {
      writer.Write("options", m_options);
      writer.Write("problems", m_problems);
      writer.Write("variables", m_variables);
    }
    #endregion
  }
}
