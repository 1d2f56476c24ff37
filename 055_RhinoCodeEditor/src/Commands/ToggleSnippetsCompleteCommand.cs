/*
 * Supplies the localized labels for turning on or off the suggestion of snippets during
 * autocompletion. The inherited base class flips the setting and reads Title, Description and the
 * error text.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.toggleSnippetsComplete")]
  public class ToggleSnippetsCompleteCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleSnippetsCompleteCommand<TEditor> where TEditor : IEditor
  {
    public ToggleSnippetsCompleteCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Snippets in Autocomplete", 479);
      Description = Rhino.UI.Localization.LocalizeString("Enable or disable suggesting snippets during autocompletion", 480);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Toggling Snippet Autocomplete", 482);
    }
  }
}
