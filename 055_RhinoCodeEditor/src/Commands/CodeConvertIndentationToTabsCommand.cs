/*
 * Specializes the shared indentation-conversion command to convert indentation to tabs. It passes
 * false to the base constructor, where the spaces variant passes true. It sets the localized title
 * and description and supplies a localized failure message.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.convertIndentToTabs")]
  public class CodeConvertIndentationToTabsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeConvertIndentationCommand<TEditor> where TEditor : IEditor
  {
    public CodeConvertIndentationToTabsCommand()
      : base(false)
    {
      Title = Rhino.UI.Localization.LocalizeString("Convert Indentation to Tabs", 592);
      Description = Rhino.UI.Localization.LocalizeString("Convert indentation to tabs", 593);
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString("Error Indenting With Tabs", 595);
    }
  }
}
