/*
 * Opens the page labeled as the Rhino.Python fundamentals guide in the browser. The address is
 * fixed and passed to the OpenUrlCommand base constructor, and only the localized labels are set
 * here.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.openRhinoPythonBasics", CommandExposure.Public)]
  public class OpenRhinoPythonBasicsCommand<TEditor> : OpenUrlCommand where TEditor : IEditor
  {
    public OpenRhinoPythonBasicsCommand()
      : base("https://developer.example/api/RhinoScriptSyntax/")
    {
      Title = Rhino.UI.Localization.LocalizeString("Rhino.Python Fundamentals...", 517);
      Description = Rhino.UI.Localization.LocalizeString("Open Rhino.Python online guide in browser", 518);
    }
  }
}
