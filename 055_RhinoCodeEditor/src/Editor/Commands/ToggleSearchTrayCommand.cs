/*
 * Tray toggle for the Search tray that moves focus to the search box after the base command has
 * switched the tray and its visibility.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleSearchTray")]
  internal sealed class ToggleSearchTrayCommand : BrowserTrayToggleCommand
  {
    public ToggleSearchTrayCommand() : base(Panels.BrowsersTray.Search)
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Search Panel", 122);
      Description = Rhino.UI.Localization.LocalizeString("Toggle search panel", 123);
    }

    public async override Task ExecuteWith(RCE rce)
    {
      await base.ExecuteWith(rce);
      // This also runs when the toggle has just hidden the browser.
      rce.Browser.Search.FocusSearchBox();
    }
  }
}
