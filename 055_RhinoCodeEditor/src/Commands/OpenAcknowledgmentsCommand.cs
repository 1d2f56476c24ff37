/*
 * Opens the acknowledgments page in the browser. The fixed address is passed once to the
 * OpenUrlCommand base constructor, and this class only sets the localized title and description.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.openAcknowledgments", CommandExposure.Public)]
  public class OpenAcknowledgmentsCommand<TEditor> : OpenUrlCommand where TEditor : IEditor
  {
    public OpenAcknowledgmentsCommand()
      : base("https://product.example/acknowledgments/#script-editor")
    {
      Title = Rhino.UI.Localization.LocalizeString("Acknowledgments...", 513);
      Description = Rhino.UI.Localization.LocalizeString("Open acknowledgments page in browser", 514);
    }
  }
}
