/*
 * Opens the help topics page in the browser. The address is fixed and given to the OpenUrlCommand
 * base constructor, while this class supplies only the localized labels.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.openHelpTopics", CommandExposure.Public)]
  public class OpenHelpTopicsCommand<TEditor> : OpenUrlCommand where TEditor : IEditor
  {
    public OpenHelpTopicsCommand()
      : base("https://developer.example/api/RhinoScriptSyntax/")
    {
      Title = Rhino.UI.Localization.LocalizeString("Help Topics...", 511);
      Description = Rhino.UI.Localization.LocalizeString("Open help topics page in browser", 512);
    }
  }
}
