/*
 * Toggles the help browser tray; the base command handles all behavior, and this class only
 * selects the tray and labels.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleHelpTray")]
public class ToggleHelpTrayCommand : BrowserTrayToggleCommand<IEditor>
{
    public ToggleHelpTrayCommand() : base(BrowserTray.Help)
    {
        Title = Localization.LocalizeString("Toggle Help Panel", 39);
        Description = Localization.LocalizeString("Toggle visibility of help panel", 751);
    }
}
