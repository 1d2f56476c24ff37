/*
 * Binds the shared tray-toggle command to the tests panel and adds only its localized texts.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.toggleTestsTray", CommandExposure.Public)]
public class ToggleTestsTrayCommand<TEditor> : BrowserTrayToggleCommand<TEditor> where TEditor : IMainEditor
{
    /// <summary>
    /// The tray value picks which browser panel the base shows or hides.
    /// </summary>
    public ToggleTestsTrayCommand() : base(BrowserTray.Tests)
    {
        Title = Localization.LocalizeString("Toggle Tests Panel", 811);
        Description = Localization.LocalizeString("Toggle visibility of tests panel", 812);
    }
}
