/*
 * Toggles the project panel like the other tray commands, but is enabled only while the projects
 * aspect has a library. The enabled state is checked again whenever HasLibrary changes.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.toggleProjectTray", CommandExposure.Public)]
public class ToggleProjectTrayCommand<TEditor> : BrowserTrayToggleCommand<TEditor> where TEditor : IMainEditor
{
    public ToggleProjectTrayCommand() : base(BrowserTray.Project)
    {
        Title = Localization.LocalizeString("Toggle Project Panel", 41);
        Description = Localization.LocalizeString("Toggle visibility of project panel", 809);
    }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        // Reruns OnModelChanged each time the projects aspect signals a change to HasLibrary.
        Bind(OnModelChanged, editor.Projects, nameof(ILibraryAspect.HasLibrary));
    }

    protected override void OnModelChanged()
    {
        base.OnModelChanged();
        // This can only narrow what the base computed: if the base enables the command but no
        // library is loaded, it ends disabled.
        CanExecute &= m_editor.Projects.HasLibrary;
    }
}
