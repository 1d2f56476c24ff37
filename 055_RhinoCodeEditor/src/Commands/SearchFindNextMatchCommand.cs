/*
 * Configures the library find-next command with localized text and an F3 shortcut. Its only
 * override is the failure message.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.findNext", CommandExposure.Public)]
    public class SearchFindNextMatchCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchFindNextMatchCommand<TEditor>
        where TEditor : IEditor
    {
        public Keys Shortcut { get; }

        public SearchFindNextMatchCommand()
        {
            // F3 is used alone, without UI.Extensions.Modifier, and ShortKeys gets false here,
            // where the clipboard and select-all commands pass true.
            Shortcut = Eto.Forms.Keys.F3;
            Title = Rhino.UI.Localization.LocalizeString("Find Next", 764);
            Description = Rhino.UI.Localization.LocalizeString("Find and focus editor on next match", 765);
            Keys = new ShortKeys(Shortcut, false);
        }

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Finding Next Search", 766);
    }
}
