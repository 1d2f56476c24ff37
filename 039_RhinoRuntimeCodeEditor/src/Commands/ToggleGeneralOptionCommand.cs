/*
 * Commands that flip a three-way general option for a while and then put back what it was. The
 * first Switch stores the option's current value and forces it on or off; the next Switch restores
 * the stored value, even if it was null (unset). Each call applies the general options. Derived
 * commands choose which option to flip and add their own availability checks.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;

public abstract class ToggleGeneralOptionCommand<TEditor> : EditorToggleCommand<TEditor>
where TEditor : IEditor
{
    /// <summary>
    /// Holds the value from before the first Switch, including null, until the second Switch
    /// restores it.
    /// </summary>
    protected bool? m_previous;
    protected bool m_toggled;

    protected abstract IToggle3WayAspect GetOption();
    protected abstract bool GetMode();

    public ToggleGeneralOptionCommand(bool defaultMode)
    : base(defaultMode)
    { }

    /// <summary>
    /// The mode argument is used only on the toggling-on call. For example, with Value null,
    /// Switch(true) stores null and sets Value to true; the next Switch sets Value back to null,
    /// whatever mode it gets.
    /// </summary>
    public sealed override Task Switch(bool mode, System.Threading.CancellationToken token)
    {
        var aspect = GetOption();
        if (m_toggled)
        {
            aspect.Value = m_previous;
            m_previous = null;
            m_toggled = false;
        }
        else
        {
            m_toggled = true;
            m_previous = aspect.Value;
            aspect.Value = mode;
        }

        // Runs on both branches, so restoring the old value is applied just like setting the new
        // one.
        m_editor.Options.GeneralOptionsAspect.ApplyChanges();
        return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
        // Mode reflects the resolved boolean from GetMode, not the three-way value being flipped.
        Mode = GetMode();
        CanExecute = true;
    }
}

public abstract class ProblemsToggleWarningsCommand<TEditor> : ToggleGeneralOptionCommand<TEditor>
where TEditor : IEditor
{
    protected ProblemsToggleWarningsCommand()
    : base(false)
    { }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
        Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, nameof(IGeneralOptionsAspect.DiagnosticsWarnings));
    }

    protected override IToggle3WayAspect GetOption()
    {
        return m_editor.Options.GeneralOptionsAspect.DiagnosticsWarningsAspect;
    }

    protected override bool GetMode()
    {
        return m_editor.Options.GeneralOptionsAspect.DiagnosticsWarnings;
    }

    protected override void OnModelChanged()
    {
        base.OnModelChanged();
        // Keeps the base result but disables the command while the editor holds no code.
        CanExecute &= m_editor.Codes.HasCodes;
    }
}

public abstract class ProblemsToggleInfosCommand<TEditor> : ToggleGeneralOptionCommand<TEditor>
where TEditor : IEditor
{
    protected ProblemsToggleInfosCommand()
    : base(false)
    { }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
        Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, nameof(IGeneralOptionsAspect.DiagnosticsInfos));
    }

    protected override IToggle3WayAspect GetOption()
    {
        return m_editor.Options.GeneralOptionsAspect.DiagnosticsInfosAspect;
    }

    protected override bool GetMode()
    {
        return m_editor.Options.GeneralOptionsAspect.DiagnosticsInfos;
    }

    protected override void OnModelChanged()
    {
        base.OnModelChanged();
        CanExecute &= m_editor.Codes.HasCodes;
    }
}
