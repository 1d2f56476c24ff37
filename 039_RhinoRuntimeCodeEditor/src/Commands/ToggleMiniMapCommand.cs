/*
 * Shows or hides the mini map through the shared override toggle, watching the editor's
 * ShowMiniMap override so the command's state follows it.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editing;

public abstract class ToggleMiniMapCommand<TEditor> : ToggleOptionOverrideCommand<TEditor>
where TEditor : IEditor
{
    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Options, nameof(IOptionsAspect.ShowMiniMap));
    }

    protected override bool? GetOption()
    {
        return m_editor.Options.ShowMiniMap;
    }

    protected override bool? GetOption(EditorOptions options)
    {
        // An unset mini-map default for the language reads as false.
        return options.MiniMap.GetValueOrDefault();
    }

    protected override void SetOption(bool? value)
    {
        m_editor.Options.ShowMiniMap = value;
    }
}
