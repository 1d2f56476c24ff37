/*
 * Holds two main-editor commands over a single project item. One puts the item's path on the
 * clipboard through a string extension; the other is the reveal command, whose base is
 * parameterized by the Eto window type. Both pass the editor and the item to bases that do the
 * actual work and only supply localized text. The reveal command chooses its wording by checking
 * at construction whether the runtime targets the Mac.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main
{
  /// <summary>
  /// This class copies the path of the item, and carries its own command identity,
  /// distinct from the reveal command below.
  /// </summary>
  [CommandIdentity("editor.projectCopyPathOne")]
  public class ProjectCopyPathOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectCopyPathOneCommand<TEditor>
  where TEditor : IMainEditor
  {
    public ProjectCopyPathOneCommand() {
      Title = Localization.LocalizeString("Copy Path", 1209);
      Description = Localization.LocalizeString("Copy path of this item", 1210);
    }
    public ProjectCopyPathOneCommand(TEditor editor, IProjectItem item) : base(editor, item) {
      Title = Localization.LocalizeString("Copy Path", 1209);
      Description = Localization.LocalizeString("Copy path of this item", 1210);
    }

    /// <summary>
    /// Sends the text the base produces to the clipboard through the string extension.
    /// </summary>
    protected override void CopyToClipboard(string text) =>
      text.SetClipboardText();

    protected override string GetErrorMessage()=>
      Localization.LocalizeString("Error Revealing Resource", 1121);
  }

  [CommandIdentity("editor.projectRevealOne")]
  public class ProjectRevealOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectRevealOneCommand<TEditor, Window>
  where TEditor : IMainEditor
  {
    public ProjectRevealOneCommand() {
      // The target OS is read each time a command is built, so the wording is fixed per instance.
      // A Mac target gets the Finder wording; any other target gets the File Explorer wording.
      var mac = (RhinoCode.TargetOS == TargetOS.Mac);
      Title = mac? Localization.LocalizeString("Reveal in Finder", 1117):
        Localization.LocalizeString("Reveal in File Explorer", 1118);
      Description = mac? Localization.LocalizeString("Reveal in Finder", 1261):
        Localization.LocalizeString("Reveal in File Explorer", 1262);
    }
    public ProjectRevealOneCommand(TEditor editor, IProjectItem item) : base(editor, item) {
      var mac = (RhinoCode.TargetOS == TargetOS.Mac);
      Title = mac? Localization.LocalizeString("Reveal in Finder", 1117):
        Localization.LocalizeString("Reveal in File Explorer", 1118);
      Description = mac? Localization.LocalizeString("Reveal in Finder", 1263):
        Localization.LocalizeString("Reveal in File Explorer", 1264);
    }

    protected override string GetErrorMessage()=>
      Localization.LocalizeString("Error Revealing Resource", 1121);
  }
}
