/*
 * Builds the uppercase variant of the shared case-transform command. It passes TextCasing.Upper to
 * the base constructor and supplies the localized title, description and error text.
 */
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.transformSelectedToUpper", CommandExposure.Public)]
    public class CodeTransformSelectedToUpperCaseCommand<TEditor> : CodeTransformSelectedToCaseCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// The TextCasing value passed here is all that separates this command's behaviour from the
        /// other case commands.
        /// </summary>
        public CodeTransformSelectedToUpperCaseCommand() : base(TextCasing.Upper)
        {
            Title = Rhino.UI.Localization.LocalizeString("Transform To Uppercase", 693);
            Description = Rhino.UI.Localization.LocalizeString("Transform selected text to uppercase", 694);
        }

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Changing Text Case", 695);
    }
}
