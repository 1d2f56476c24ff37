/*
 * Configures the library select-all command with a localized title, description and failure
 * message, and a Modifier+A shortcut that is kept in Shortcut and wrapped into Keys.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.selectAll", CommandExposure.Public)]
    public class CodeSelectTextCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeSelectTextCommand<TEditor> where TEditor : IEditor
    {
        public Keys Shortcut { get; }

        public CodeSelectTextCommand()
        {
            // The modifier comes from UI.Extensions.Modifier rather than a fixed key, as in the
            // paste command.
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.A;

            Title = Rhino.UI.Localization.LocalizeString("Select All", 174);
            Description = Rhino.UI.Localization.LocalizeString("Select all the text", 175);
            Keys = new ShortKeys(Shortcut, true);
        }

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Selecting Text", 645);
    }
}
