/*
 * Configures the library find-previous command with a localized title, description and failure
 * message.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.findPrev", CommandExposure.Public)]
    public class SearchFindPrevMatchCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchFindPrevMatchCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Unlike the find-next command, this class assigns no Shortcut or Keys, so it defines no
        /// key combination of its own.
        /// </summary>
        public SearchFindPrevMatchCommand()
        {
            Title = Rhino.UI.Localization.LocalizeString("Find Previous", 753);
            Description = Rhino.UI.Localization.LocalizeString("Find and focus editor on previous match", 762);
        }

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Finding Previous Search", 763);
    }
}
