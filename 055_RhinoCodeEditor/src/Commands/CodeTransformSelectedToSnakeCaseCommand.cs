/*
 * Provides the snake case variant of the shared case-transform command. TextCasing.Snake goes to
 * the base constructor, and this class fills in only the localized title, description and error
 * text.
 */
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.transformSelectedToSnake", CommandExposure.Public)]
    public class CodeTransformSelectedToSnakeCaseCommand<TEditor> : CodeTransformSelectedToCaseCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// Only TextCasing.Snake varies the behaviour, and the identity string is what sets this
        /// command apart from the other case commands.
        /// </summary>
        public CodeTransformSelectedToSnakeCaseCommand() : base(TextCasing.Snake)
        {
            Title = Rhino.UI.Localization.LocalizeString("Transform To Snake Case", 686);
            Description = Rhino.UI.Localization.LocalizeString("Transform selected text to snake case", 687);
        }

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Changing Text Case", 689);
    }
}
