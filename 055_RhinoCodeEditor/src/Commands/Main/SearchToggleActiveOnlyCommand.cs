/*
 * Adapts the shared command that switches search between the active script and all open scripts to
 * the main editor. It supplies only a localized title, description and error message; the toggling
 * itself lives in the base.
 */
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.toggleActiveOnly")]
  public class SearchToggleActiveOnlyCommand<TEditor>:
    Rhino.Runtime.Code.Editor.Commands.SearchToggleActiveOnlyCommand<TEditor>
  where TEditor : IMainEditor
  {
    public SearchToggleActiveOnlyCommand()
    {
      Title = Localization.LocalizeString("Toggle Search Active or All Scripts", 821);
      Description = Localization.LocalizeString("Toggle search and replace in active script or all open scripts", 822);
    }
    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Toggling Search Active Only", 823);
  }
}
