/*
 * Turns word-based completion on or off through the shared override toggle, watching the editor's
 * ShowWordBasedCompletion override so the command's state follows it.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editing;

public abstract class ToggleWordBasedCompleteCommand<TEditor> : ToggleOptionOverrideCommand<TEditor>
where TEditor : IEditor
{
    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Options, nameof(IOptionsAspect.ShowWordBasedCompletion));
    }

    protected override bool? GetOption()
    {
        return m_editor.Options.ShowWordBasedCompletion;
    }

    protected override bool? GetOption(EditorOptions options)
    {
        // Reads the word-based flag from the completion options, where an unset value counts as
        // false.
        return options.CompleteOptions.WordBased.GetValueOrDefault();
    }

    protected override void SetOption(bool? value)
    {
        m_editor.Options.ShowWordBasedCompletion = value;
    }
}
