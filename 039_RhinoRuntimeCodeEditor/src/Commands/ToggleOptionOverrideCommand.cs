/*
 * Toggles for editor display and completion options, where an editor-wide override wins over the
 * current language's default. OnModelChanged works out the shown mode from that override, from the
 * current code's language options, or as false when there is no code. Switch writes a concrete
 * override, and derived classes supply the three accessors and bind their own override property.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editing;

public abstract class ToggleOptionOverrideCommand<TEditor> : EditorToggleCommand<TEditor>
where TEditor : IEditor
{
    protected abstract bool? GetOption();
    protected abstract bool? GetOption(EditorOptions options);
    protected abstract void SetOption(bool? value);

    protected ToggleOptionOverrideCommand()
    : base(false)
    { }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
        // Rebinding on Current means moving to code in another language re-resolves a mode that
        // comes from that language's defaults.
        Bind(OnModelChanged, editor.Codes, "Current");
    }

    public override Task Switch(bool mode, System.Threading.CancellationToken token)
    {
        // Writes a non-null value, so after the first switch the language default no longer
        // decides the mode.
        SetOption(mode);
        return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
        var option = GetOption();
        if (option.HasValue)
        {
            Mode = option.Value;
        }
        else
        {
            Code? code;
            if (m_editor.Codes.TryGetCurrent(out code))
            {
                var options = m_editor.Options.GetEditorOptions(code!.Language.Id);
                Mode = GetOption(options).GetValueOrDefault();
            }
            else
            {
                Mode = false;
            }
        }
        CanExecute = m_editor.Codes.HasCodes;
    }
}
