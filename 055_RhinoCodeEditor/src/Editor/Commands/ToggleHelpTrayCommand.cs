/*
 * Tray toggle for the Help tray that moves focus to the help search box after the base command has
 * switched the tray and its visibility.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleHelpTray")]
  internal sealed class ToggleHelpTrayCommand : BrowserTrayToggleCommand
  {
    public ToggleHelpTrayCommand() : base(Panels.BrowsersTray.Help)
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Help Panel", 39);
      Description = Rhino.UI.Localization.LocalizeString("Toggle help panel", 40);
    }

    public async override Task ExecuteWith(RCE rce)
    {
      await base.ExecuteWith(rce);
      // This also runs when the toggle has just hidden the browser.
      rce.Browser.Help.FocusSearchBox();
    }
  }
}
