/*
 * Localizes the command that reveals the active script's file in the system file browser. The
 * Window-bound base class does the reveal and asks for separate error text when no storage site
 * exists and when the reveal itself fails.
 */
namespace RhinoCodeEditor.Commands
{
  using Eto.Forms;
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.revealCode")]
  public class CodeRevealCommand<TEditor> : CodeRevealCommand<TEditor, Window>, IWindowCommand where TEditor : IEditor
  {
    public CodeRevealCommand()
    {
      // The target OS is checked once, at construction. Title and Description name Finder on Mac
      // and File Explorer on every other target, and they do not change if they are read later.
      var mac = Rhino.Runtime.Code.RhinoCode.TargetOS == Rhino.Runtime.Code.TargetOS.Mac;

      Title = mac ? Rhino.UI.Localization.LocalizeString("Reveal Script in Finder", 549) : Rhino.UI.Localization.LocalizeString("Reveal Script in File Explorer", 550);
      Description = mac ? Rhino.UI.Localization.LocalizeString("Reveal script in finder", 551) : Rhino.UI.Localization.LocalizeString("Reveal script in file explorer", 552);
    }

    protected override string GetMissingStorageSiteErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Storage Site Missing", 553);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Revealing Script Path", 557);
    }
  }
}
