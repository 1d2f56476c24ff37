/*
 * Localizes the format-script command. The inherited base class formats the active code and reads
 * these labels and the error text from this subclass.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.formatCode")]
  public class CodeFormatCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeFormatCommand<TEditor> where TEditor : IEditor
  {
    public CodeFormatCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Format", 560);
      // LongTitle gives a fuller label than the one-word Title, for places where the short form
      // alone would be unclear.
      LongTitle = Rhino.UI.Localization.LocalizeString("Format Script", 561);
      Description = Rhino.UI.Localization.LocalizeString("Format active code", 562);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Formatting Script", 563);
    }
  }
}
