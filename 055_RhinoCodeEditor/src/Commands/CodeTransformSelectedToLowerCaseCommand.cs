/*
 * Makes the lowercase variant of the shared case-transform command by passing TextCasing.Lower to
 * its base and supplying the localized title, description and failure message.
 */
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.transformSelectedToLower", CommandExposure.Public)]
    public class CodeTransformSelectedToLowerCaseCommand<TEditor> : CodeTransformSelectedToCaseCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// The behaviour comes from the base with the Lower casing; nothing in this class touches
        /// the selection itself.
        /// </summary>
        public CodeTransformSelectedToLowerCaseCommand() : base(TextCasing.Lower)
        {
            Title = Rhino.UI.Localization.LocalizeString("Transform To Lowercase", 683);
            Description = Rhino.UI.Localization.LocalizeString("Transform selected text to lowercase", 684);
        }

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Changing Text Case", 685);
    }
}
