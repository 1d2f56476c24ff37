/*
 * Shows or hides white space through the shared override toggle, watching the editor's
 * ShowWhiteSpaces override so the command's state follows it.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editing;

public abstract class ToggleWhiteSpacesCommand<TEditor> : ToggleOptionOverrideCommand<TEditor>
where TEditor : IEditor
{
    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Options, nameof(IOptionsAspect.ShowWhiteSpaces));
    }

    protected override bool? GetOption()
    {
        return m_editor.Options.ShowWhiteSpaces;
    }

    protected override bool? GetOption(EditorOptions options)
    {
        // An unset white-space default for the language reads as false.
        return options.WhiteSpaces.GetValueOrDefault();
    }

    protected override void SetOption(bool? value)
    {
        m_editor.Options.ShowWhiteSpaces = value;
    }
}
