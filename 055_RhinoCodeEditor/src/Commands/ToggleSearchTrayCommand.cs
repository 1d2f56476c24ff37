/*
 * Toggles the search browser tray; the base command handles everything, and this class only
 * selects the tray and sets localized labels.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleSearchTray")]
public class ToggleSearchTrayCommand : BrowserTrayToggleCommand<IEditor>
{
    public ToggleSearchTrayCommand() : base(BrowserTray.Search)
    {
        Title = Localization.LocalizeString("Toggle Search Panel", 122);
        Description = Localization.LocalizeString("Toggle visibility of search panel", 698);
    }
}
