namespace Rhino.Runtime.Code.Editor.Commands;

using Code.Editor.Aspects;
using Code.Editing;

/// <summary>
/// Word based completion toggle; the override falls back to CompleteOptions.WordBased of the
/// language.
/// </summary>
public abstract class ToggleWordBasedCompleteCommand<TEditor> : ToggleOptionOverrideCommand<TEditor>
where TEditor : IEditor
{
    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Options, nameof(ICustomizableEditorAspect.ShowWordBasedCompletion));
    }

    protected override bool? GetOption()
    {
        return m_editor.Options.ShowWordBasedCompletion;
    }

    protected override bool? GetOption(EditorOptions options)
    {
        // An unset language value counts as false.
        return options.CompleteOptions.WordBased.GetValueOrDefault();
    }

    protected override void SetOption(bool? value)
    {
        m_editor.Options.ShowWordBasedCompletion = value;
    }
}
