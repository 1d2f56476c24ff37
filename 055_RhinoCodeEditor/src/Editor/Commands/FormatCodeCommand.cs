/*
 * Formats the active code through the editor's formatter and reports failures as editor
 * notifications instead of letting them escape. The command is enabled only while code is being
 * edited and its language support declares it can format. It refreshes on state, active code or
 * preview changes.
 */
using System;
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.formatCode")]
    sealed class FormatCodeCommand : WithCodeCommand {
        public FormatCodeCommand() {
            Title = Localization.LocalizeString("Format", 168);
            Description = Localization.LocalizeString("Format active code", 169);
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged;


        public override async Task ExecuteWith(RCE rce) {
            var active = rce.ActiveState.ActiveCode;
            // With no active code there is nothing to format, and the command does nothing.
            if(active != null) {
                try {
                    await rce.Codes.Editors.Format(active.Code);
                } catch(LanguageFeatureNotSupportedException) { 
                    rce.NotifyError(Localization.LocalizeString("Language does not support formatting", 170));
                } catch(Exception x) {
                    // Any other failure is logged with its full exception text and shown as a
                    // generic error.
                    RhinoCode.Logger.Error($"Error formatting code | {x}");
                    rce.NotifyError(Localization.LocalizeString("Error formatting code", 171));
                }
            } else {
                return;
            }
        }

        public override void UpdateState(RCE rce) {
            var state = rce.ActiveState;

            // Every failed check falls through to disabled, for example when the edited language's
            // support is null.
            if(state.CurrentState == EditorState.EditingCode) {
                IStateCode active = state.ActiveCode;
                if(active != null) {
                    var support = active.Code.Language.Support;
                    if(support != null && support.Capabilities.CanFormat) {
                        Enabled = true;
                        return;
                    }
                }
            }

            Enabled = false;
        }
    }
}
