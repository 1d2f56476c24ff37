/*
 * Binds the shared tray-toggle command to the templates panel and adds only its localized texts.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.toggleTemplatesTray", CommandExposure.Public)]
public class ToggleTemplatesTrayCommand<TEditor> : BrowserTrayToggleCommand<TEditor> where TEditor : IMainEditor
{
    /// <summary>
    /// The tray value picks which browser panel the base shows or hides.
    /// </summary>
    public ToggleTemplatesTrayCommand() : base(BrowserTray.Templates)
    {
        Title = Localization.LocalizeString("Toggle Templates Panel", 124);
        Description = Localization.LocalizeString("Toggle visibility of templates panel", 723);
    }
}
