/*
 * Shows or hides line numbers through the shared override toggle, watching the editor's
 * ShowLineNumbers override so the command's state follows it.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editing;

public abstract class ToggleLineNumbersCommand<TEditor> : ToggleOptionOverrideCommand<TEditor>
where TEditor : IEditor
{
    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Options, nameof(IOptionsAspect.ShowLineNumbers));
    }

    protected override bool? GetOption()
    {
        return m_editor.Options.ShowLineNumbers;
    }

    protected override bool? GetOption(EditorOptions options)
    {
        // An unset line-number default for the language reads as false.
        return options.LineNumbers.GetValueOrDefault();
    }

    protected override void SetOption(bool? value)
    {
        m_editor.Options.ShowLineNumbers = value;
    }
}
