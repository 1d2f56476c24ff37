/*
 * Opens the scripting discussion forum in the browser. The forum address is fixed at construction
 * through the OpenUrlCommand base, and this class sets only the localized title and description.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.openScriptingForum", CommandExposure.Public)]
  public class OpenRhinoPythonDiscourseCommand<TEditor> : OpenUrlCommand where TEditor : IEditor
  {
    public OpenRhinoPythonDiscourseCommand()
      : base("https://forum.example/c/scripting/11")
    {
      Title = Rhino.UI.Localization.LocalizeString("Scripting Discussion on Discourse...", 523);
      Description = Rhino.UI.Localization.LocalizeString("Open scripting discussion forum in browser", 524);
    }
  }
}
