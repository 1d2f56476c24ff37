/*
 * Flips the Warnings setting of the shared editor diagnose options when run, and keeps the
 * command's highlight in line with the active editor options.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleWarnings")]
internal sealed class ToggleWarningsCommand : WithCodeCommand
{
#region Properties

    public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;

#endregion

    public ToggleWarningsCommand()
    {
        Title = Localization.LocalizeString("Toggle Warnings Messages", 154);
        Description = Localization.LocalizeString("Toggle warnings messages", 155);
    }

    public override Task ExecuteWith(RCE rce)
    {
        // A copy of the shared editor options is changed and then assigned back as a whole.
        var editor = new EditorOptions(RCE.SharedOptions.EditorOptions);
        var negated = editor.DiagnoseOptions;
        // Only Warnings is set here: an active true gives false, false gives true, and null stays
        // null. The type's own ^ operator then combines it with the copy's diagnose options.
        var opts = new DiagnoseOptions { Warnings = rce.ActiveOptions.GetEditorOptions().DiagnoseOptions.Warnings is { } i ? !i : null };

        editor.DiagnoseOptions = negated ^opts;

        RCE.SharedOptions.EditorOptions = editor;
        // Listeners are told after the new options are assigned, and the highlight is refreshed
        // last.
        RCE.OnSharedOptionsChanged();
        SetHighlight(rce);

        return Task.CompletedTask;
    }

    public override void UpdateOptions(RCE rce)
    {
        base.UpdateOptions(rce);
        SetHighlight(rce);
    }

    private void SetHighlight(RCE rce)
    {
        // A null Warnings counts as not highlighted.
        Highlighted = rce.ActiveOptions.GetEditorOptions().DiagnoseOptions.Warnings ?? false;
    }
}
