/*
 * Gives the expire-compile-cache command its localized title, description and error text. The
 * inherited base class performs the action and asks GetErrorMessage for its error wording, so this
 * class keeps no state.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.expireCodeCache")]
  public class CodeExpireCacheCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeExpireCacheCommand<TEditor> where TEditor : IEditor
  {
    public CodeExpireCacheCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Expire Code Cache", 493);
      Description = Rhino.UI.Localization.LocalizeString("Expired current code's compile cache", 494);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Expiring Cache", 495);
    }
  }
}
