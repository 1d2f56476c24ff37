/*
 * Toggles the web inspector of the Monaco editor behind the currently selected code item. If no
 * item is current, or its editor is not a MonacoEditor, switching does nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleMonacoDevMode", CommandExposure.Public)]
public class ToggleMonacoDevModeCommand<TEditor> : EditorToggleCommand<TEditor> where
    TEditor : IEditor
{
    public ToggleMonacoDevModeCommand() : base(false)
    {
        Title = "Toggle Monaco Inspector";
        Description = "Toggle web inspector panel on current monaco editor";
        CanExecute = true;
    }

    /// <summary>
    /// Both the requested state and the token are ignored, so each call simply flips the editor's
    /// own dev mode. The returned task is already complete.
    /// </summary>
    public override Task Switch(bool a, CancellationToken token)
    {
        if (m_editor.Codes.TryGetCurrent(out var item) &&
            item.Editor is MonacoEditor monaco)
            monaco.ToggleDevMode();

        return Task.CompletedTask;
    }

    protected override string GetErrorMessage() =>
        "Error Toggling Monaco Inspector";
}
