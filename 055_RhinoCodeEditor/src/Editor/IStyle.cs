/*
 * Style kept per workspace, holding the editor window and control board, with an explicit call
 * that triggers a theme change.
 */
using RhinoCodeEditor.Models;

namespace RhinoCodeEditor.Editor;

internal interface IStyle : IWorkspaceProperty<StyleScope, IStyleChange>
{
    WorkspaceEditorWindow Window { get; set; }
    IControlBoard ControlBoard { get; set; }

    void TriggerThemeChange();
}
