/*
 * Provides the title case variant of the case-transform command by giving TextCasing.Title to its
 * base, together with the localized title, description and failure message shown to the user.
 */
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.transformSelectedToTitle", CommandExposure.Public)]
    public class CodeTransformSelectedToTitleCaseCommand<TEditor> : CodeTransformSelectedToCaseCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// No shortcut is assigned here, unlike the paste and select-all commands.
        /// </summary>
        public CodeTransformSelectedToTitleCaseCommand() : base(TextCasing.Title)
        {
            Title = Rhino.UI.Localization.LocalizeString("Transform To Title Case", 690);
            Description = Rhino.UI.Localization.LocalizeString("Transform selected text to title case", 691);
        }

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Changing Text Case", 692);
    }
}
