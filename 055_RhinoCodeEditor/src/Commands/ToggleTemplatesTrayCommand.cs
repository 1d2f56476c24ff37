/*
 * Toggles the templates browser tray; the base command handles everything, and this class only
 * selects the tray and sets localized labels.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleTemplatesTray")]
public class ToggleTemplatesTrayCommand : BrowserTrayToggleCommand<IEditor>
{
    public ToggleTemplatesTrayCommand() : base(BrowserTray.Templates)
    {
        Title = Localization.LocalizeString("Toggle Templates Panel", 124);
        Description = Localization.LocalizeString("Toggle visibility of templates panel", 723);
    }
}
