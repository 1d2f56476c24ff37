/*
 * Specializes the shared indentation-conversion command to convert indentation to spaces. The
 * constructor passes true to the base command and sets the localized title and description. The
 * override supplies the localized message shown when the conversion fails.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.convertIndentToSpaces")]
  public class CodeConvertIndentationToSpacesCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeConvertIndentationCommand<TEditor> where TEditor : IEditor
  {
    public CodeConvertIndentationToSpacesCommand()
      : base(true)
    {
      Title = Rhino.UI.Localization.LocalizeString("Convert Indentation to Spaces", 589);
      Description = Rhino.UI.Localization.LocalizeString("Convert indentation to spaces", 590);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Indenting With Spaces", 591);
    }
  }
}
