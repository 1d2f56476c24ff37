/*
 * Implements an editor command that replaces the first script in a script editor with text loaded
 * from a storage location the user picks, then reformats it using the editor's indentation option.
 * Execute asks for a storage site, opens it, loads a file filtered by the script's language
 * specifiers, and writes the text through SetImportedText. When the script has an undo stack, the
 * change is wrapped in an Action holding the old and new text, so undo and redo go back through
 * SetText. Failures are logged and shown as an editor error message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using RhinoCodeEditor;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using Eto.Forms;

namespace RhinoCodePlatform.GH.Context
{
    [CommandIdentity("gh1Editor.importFrom")]
    public class ImportFromCommand : EditorCommand<ScriptEditorVM>, IWindowCommand
    {
        public ImportFromCommand()
        {
            Title = "Import Script";
            Description = "Import script from file and replace existing";
            CanExecute = true;
        }
        
        public override void Bind(ScriptEditorVM editor)
        {
            base.Bind(editor);

            // Re-evaluates availability whenever IsRunning changes on the editor's codes, so the
            // command is disabled while they report running.
            Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.IsRunning));
        }

        /// <summary>
        /// Callback when the codes list is busy. Enable or disable the action.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            CanExecute = !m_editor.Codes.IsRunning;
        }

        #region Overrides

        /// <summary>
        /// The parameterless overload passes a null parent window to the storage dialog.
        /// </summary>
        public sealed override Task Execute(CancellationToken token)
        {
            return Execute(null, token);
        }

        public async Task Execute(Window parent, CancellationToken token)
        {
            try
            {
                // Only the code at index 0 is imported into; with an empty list the command
                // returns without doing anything.
                if (!m_editor.Codes.TryGet(0, out var code))
                    return;

                var site = await m_editor.Prompts.SelectStorageSite();
                // A null site, or a null storage below, means nothing was chosen, and the command
                // ends quietly without an error message.
                if (site == null)
                    return;

                using var context = site.Open(parent, ThemeRegistry.Service.GetStorageSiteTheme());
                var storage = context.Load(code.Language.Specifiers, "Select Script");

                if (storage == null)
                    return;

                var data = storage.Load().Data;
                var imported = data.GetCharacters();

                // Without an undo stack the text is replaced directly and no undo entry is
                // recorded.
                if (!m_editor.Actions.TryGetStack(code.Id, out var stack))
                {
                    await SetImportedText(code, imported);
                    return;
                }

                // The current text is taken before replacement and becomes the undo text, while
                // the imported text becomes the redo text.
                string text = code.Text;
                var action = new Action("Import Script", this, code.Id, text, imported);
                using var with = stack.With(action);
                // The replacement runs inside the stack's scope for this action and its
                // text-change wrapper, tying the edit to the action.
                await with.TryExecute(() => stack.WithTextChange(() => SetImportedText(code, imported)));
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error($"Error importing gh script | {error}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Looks the code up again by id, so an undo or redo on a script that is no longer found
        /// does nothing; exceptions are logged with the caller's message.
        /// </summary>
        protected Task SetText(Guid id, string text, string errorMsg, CancellationToken ct)
        {
            try
            {
                if (m_editor.Codes.TryFind(id, out var code))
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

        /// <summary>
        /// Sets the raw text first, then replaces it with the formatted version only if formatting
        /// succeeds; for example, a WhiteSpaceIndent option of true gives IndentWithSpaces true.
        /// </summary>
        protected Task SetImportedText(Code code, string text)
        {
            code.Text.Set(text);
            var options = m_editor.Options.GetEditorOptions(code.Language.Id);
            var settings = new FormatOptions { IndentWithSpaces = options.WhiteSpaceIndent };
            if (code.TryFormat(settings, out var formatted))
            {
                code.Text.Set(formatted);
            }

            return Task.CompletedTask;
        }

        #endregion

        #region Error message

        protected override string GetErrorMessage()
        {
            return "Error Importing Script";
        }

        #endregion

        #region Action

        /// <summary>
        /// Undo reapplies the pre-import text and Redo reapplies the imported text, both through
        /// SetText, so both are formatted again.
        /// </summary>
        protected class Action : CodeTextAction<ImportFromCommand>
        {
            public Action(string title, ImportFromCommand command, Guid id, string undoText, string redoText)
                : base(title, command, id, undoText, redoText)
            { }

            public override Task Undo(CancellationToken token)
            {
                return m_command.SetText(Id, UndoText, "Error undoing script import", token);
            }

            public override Task Redo(CancellationToken token)
            {
                return m_command.SetText(Id, RedoText, "Error redoing script import", token);
            }
        }

        #endregion
    }
}
