/*
 * Binds the shared tray-toggle command to the explorer panel and adds only its localized texts.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.toggleExplorerTray", CommandExposure.Public)]
public class ToggleExplorerTrayCommand<TEditor> : BrowserTrayToggleCommand<TEditor> where TEditor : IMainEditor
{
    /// <summary>
    /// The tray value picks which browser panel the base shows or hides.
    /// </summary>
    public ToggleExplorerTrayCommand() : base(BrowserTray.Explorer)
    {
        Title = Localization.LocalizeString("Toggle Explorer Panel", 37);
        Description = Localization.LocalizeString("Toggle visibility of explorer panel", 810);
    }
}
