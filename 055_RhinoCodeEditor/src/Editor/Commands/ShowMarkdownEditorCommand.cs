/*
 * Switches the active markdown document to its edit view. Enabled needs the base rules, a markdown
 * language and writable text, and Highlighted shows the document is already being edited. The
 * command also refreshes when the code's read-only flag changes.
 */
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.showMarkdownEditor")]
    sealed class ShowMarkdownEditorCommand : WithCodeCommand {
        public ShowMarkdownEditorCommand() {
            Title = Localization.LocalizeString("Show Markdown Editor", 214);
            Description = Localization.LocalizeString("Show markdown editor", 215);
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged | StateScope.CodeReadonlyChange;


        public override Task ExecuteWith(RCE rce) {
            rce.Codes.Editors.ShowEditContext();
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            // Without active code, the base result stands and Highlighted is not touched.
            if(rce.ActiveState.ActiveCode?.Code is Rhino.Runtime.Code.Code code) {
                Enabled = Enabled && Rhino.Runtime.Code.Languages.LanguageSpec.Markdown.Matches(code.Language.Id) && !code.Text.IsReadOnly;
                Highlighted = Enabled && rce.Codes.Editors.IsEditing(code);
            }
        }
    }
}
