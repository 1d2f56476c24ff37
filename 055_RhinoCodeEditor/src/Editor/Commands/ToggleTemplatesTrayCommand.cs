/*
 * Binds the shared tray toggle behaviour to the Templates tray and adds only a localized title and
 * description.
 */
namespace RhinoCodeEditor.Editor.Commands
{
  [Attributes.CommandId("editor.toggleTemplatesTray")]
  internal sealed class ToggleTemplatesTrayCommand : BrowserTrayToggleCommand
  {
    public ToggleTemplatesTrayCommand() : base(Panels.BrowsersTray.Templates)
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Templates Panel", 124);
      Description = Rhino.UI.Localization.LocalizeString("Toggle templates panel", 125);
    }
  }
}
