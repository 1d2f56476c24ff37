/*
 * Switches the active markdown document to its preview view, the counterpart of the markdown edit
 * command. It is enabled for markdown code when the base rules allow it, with no read-only check.
 * It is highlighted while the document is not being edited.
 */
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.showMarkdownPreview")]
    sealed class ShowMarkdownPreviewCommand : WithCodeCommand {
        public ShowMarkdownPreviewCommand() {
            Title = Localization.LocalizeString("Show Markdown Preview", 216);
            Description = Localization.LocalizeString("Show markdown preview", 217);
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged;


        public override Task ExecuteWith(RCE rce) {
            rce.Codes.Editors.ShowPreviewContext();
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            if(rce.ActiveState.ActiveCode?.Code is Rhino.Runtime.Code.Code code) {
                Enabled = Enabled && Rhino.Runtime.Code.Languages.LanguageSpec.Markdown.Matches(code.Language.Id);
                // A document that is not in edit mode is taken to be showing its preview.
                Highlighted = Enabled && !rce.Codes.Editors.IsEditing(code);
            }
        }
    }
}
