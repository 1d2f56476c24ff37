/*
 * Toggles the examples browser tray; the base command handles everything, and this class only
 * selects the tray and sets localized labels.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleExamplesTray")]
public class ToggleExamplesTrayCommand : BrowserTrayToggleCommand<IEditor>
{
    public ToggleExamplesTrayCommand() : base(BrowserTray.Examples)
    {
        Title = Localization.LocalizeString("Toggle Examples Panel", 35);
        Description = Localization.LocalizeString("Toggle visibility of examples panel", 726);
    }
}
