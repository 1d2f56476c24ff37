using Eto.Forms;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Defines a standard interface for containers that aid in hosting a <see cref="ISplitterTray"/>
/// within a split panel.
/// </summary>
public abstract class BaseTrayContainer : BasePanel, ISplitterTray
{
    public TrayTabs Tabs { get; }

    /// <summary>
    /// Compact is the inverse of Visible; the event fires only when the state really changes.
    /// </summary>
    public bool Compact
    {
        get => !Visible;
        set
        {
            if (Visible == !value)
                return;

            Visible = !value;
            CompactChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler? CompactChanged;

    protected BaseTrayContainer(TrayTabs tabs)
    {
        Tabs = tabs;
    }

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        BackgroundColor = Theme.FieldColor;
    }
}
