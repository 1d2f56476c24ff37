/*
 * Opens the online scripting guides in the browser. The address is fixed and passed to the
 * OpenUrlCommand base, and this class sets only the localized labels.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.openScriptingGuides")]
  public class OpenScriptingGuidesCommand<TEditor> : OpenUrlCommand where TEditor : IEditor
  {
    public OpenScriptingGuidesCommand()
      : base("https://developer.example/guides/scripting/")
    {
      Title = Rhino.UI.Localization.LocalizeString("Scripting Guide...", 515);
      Description = Rhino.UI.Localization.LocalizeString("Open online scripting guides in browser", 516);
    }
  }
}
