/*
 * Configures the library paste command for this editor. The constructor sets a localized title and
 * description and a Modifier+V shortcut. The overrides give the base class clipboard text read
 * through UI.Extensions and the localized message for a failed paste.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.pasteClipboard", CommandExposure.Public)]
    public class CodePasteTextCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodePasteTextCommand<TEditor> where TEditor : IEditor
    {
        public Keys Shortcut { get; }

        public CodePasteTextCommand()
        {
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.V;

            Title = Rhino.UI.Localization.LocalizeString("Paste", 180);
            Description = Rhino.UI.Localization.LocalizeString("Paste clipboard text", 181);
            // Keys is built from Shortcut, so the public Shortcut property and Keys hold the same
            // key combination.
            Keys = new ShortKeys(Shortcut, true);
        }

        protected override string GetClipboardText() => UI.Extensions.GetClipboardText();

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Pasting Text", 644);
    }
}
