/*
 * Turns the shared case-transform command into its camel case variant. TextCasing.Camel is handed
 * to the base constructor, and this class adds only the localized title, description and failure
 * text.
 */
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.transformSelectedToCamel", CommandExposure.Public)]
    public class CodeTransformSelectedToCamelCaseCommand<TEditor> : CodeTransformSelectedToCaseCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// The casing value is the only input that affects behaviour; everything else here is
        /// display text.
        /// </summary>
        public CodeTransformSelectedToCamelCaseCommand() : base(TextCasing.Camel)
        {
            Title = Rhino.UI.Localization.LocalizeString("Transform To Camel Case", 663);
            Description = Rhino.UI.Localization.LocalizeString("Transform selected text to camel case", 664);
        }

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Changing Text Case", 681);
    }
}
