/*
 * Replaces the first script in the editor with text loaded from a storage site, then reformats it
 * using the language's editor indent setting. Execute prompts for a site, opens it, loads a file
 * matching the script's language, decodes its characters, and writes them either inside the code's
 * action stack with an undoable Action or directly when no stack exists. The command is disabled
 * while the codes are running, and any exception in Execute is logged and shown as an error
 * message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editing;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.GH.Context
{
  [CommandIdentity("gh1Editor.importFrom", CommandExposure.Public)]
  public class GHImportFromCommand : EditorCommand<ScriptEditorVM>, IWindowCommand
  {
    public GHImportFromCommand()
    {
      Title = "Import Script";
      Description = "Import script from file and replace existing";
      CanExecute = true;
    }

    public override void Bind(ScriptEditorVM editor)
    {
      base.Bind(editor);
      // Ties OnModelChanged to changes of IsRunning on the code list, so CanExecute follows the
      // run state.
      base.Bind(OnModelChanged, editor.Codes, nameof(m_editor.Codes.IsRunning));
    }

    public sealed override Task Execute(CancellationToken token) => Execute(null, token);

    public async Task Execute(Window parent, CancellationToken token)
    {
      try
      {
        // Only the code at index 0 is imported into; with no code the command returns without
        // prompting.
        if (m_editor.Codes.TryGet(0, out Code code) is false)
          return;

        // If no site is selected, storage is null and nothing is opened or disposed; otherwise the
        // opened storage is disposed when Execute ends.
        using var storage = await m_editor.Prompts.SelectStorageSite() is not IStorageSite storageSite ? null : storageSite.Open(parent, ThemeRegistry.Service.GetStorageSiteTheme());
        if (storage is not null)
        {
          if (storage.Load(code.Language.Specifiers, "Select Script") is IStorage selected)
          {
            var data = selected.Load().Data;
            var imported = StorageCharData.GetCharacters(data);
            CodeActionStack stack = default;
            if (m_editor.Actions.TryGetStack(code.Id, out stack))
            {
              // The current text becomes the undo text and the imported text the redo text of the
              // action.
              var undoText = (string)code.Text;
              var action = new Action("Import Script", this, code.Id, undoText, imported);
              using var with = stack.With(action);
              await with.TryExecute(() => stack.WithTextChange(() => SetImportedText(code, imported)));
            }
            else await SetImportedText(code, imported);
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error importing gh script | {e}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    /// <summary>
    /// Called by Undo and Redo; if no code with this id is found, nothing changes and a completed
    /// task is returned.
    /// </summary>
    protected Task SetText(Guid id, string text, string errorMsg, CancellationToken e)
    {
      try
      {
        if(m_editor.Codes.TryFind(id, out Code code))
        {
          return SetImportedText(code, text);
        }
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error($"{errorMsg} | {error}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected Task SetImportedText(Code code, string text)
    {
      // The raw text is set first so TryFormat works on the imported content; if formatting fails,
      // the unformatted text stays.
      code.Text.Set(text);
      var options = m_editor.Options.GetEditorOptions(code.Language.Id);
      var formatOptions = new FormatOptions { IndentWithSpaces = options.WhiteSpaceIndent };
      if (code.TryFormat(formatOptions, out string formatted))
      {
        code.Text.Set(formatted);
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Codes.IsRunning is false;
    }

    protected override string GetErrorMessage() => "Error Importing Script";

    protected class Action : CodeTextAction<GHImportFromCommand>
    {
      public Action(string title, GHImportFromCommand command, Guid id, string undoText, string redoText) : base(title, command, id, undoText, redoText) { }

      /// <summary>
      /// Undo and Redo find the code again by its id rather than holding a Code reference.
      /// </summary>
      public override Task Undo(CancellationToken token) => m_command.SetText(Id, UndoText, "Error undoing script import", token);
      public override Task Redo(CancellationToken token) => m_command.SetText(Id, RedoText, "Error redoing script import", token);
    }
  }
}
