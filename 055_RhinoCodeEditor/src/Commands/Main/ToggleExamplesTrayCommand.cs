/*
 * Binds the shared tray-toggle command to the examples panel and adds only its localized texts.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.toggleExamplesTray", CommandExposure.Public)]
public class ToggleExamplesTrayCommand<TEditor> : BrowserTrayToggleCommand<TEditor> where TEditor : IMainEditor
{
    /// <summary>
    /// The tray value picks which browser panel the base shows or hides.
    /// </summary>
    public ToggleExamplesTrayCommand() : base(BrowserTray.Examples)
    {
        Title = Localization.LocalizeString("Toggle Examples Panel", 35);
        Description = Localization.LocalizeString("Toggle visibility of examples panel", 726);
    }
}
