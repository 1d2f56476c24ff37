/*
 * Wraps a command as one entry in a prompt list. Its title, tooltip, enabled state and highlight
 * follow the command through bindings, its plain and highlighted icons are reloaded at each theme
 * change, and choosing it runs the command.
 */
using System.Linq.Expressions;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class LegacyCommandPromptItem : PromptItem
{
    protected Icon? m_icon;
    protected Icon? m_iconHighlighted;
    protected bool m_cmdHighlighted;

    public BaseCommand Command { get; }

    public bool Highlighted
    {
        get => m_cmdHighlighted;
        set
        {
            Image = Focused ? m_iconHighlighted : m_icon;
            m_cmdHighlighted = value;
        }
    }

    public LegacyCommandPromptItem(BaseCommand command)
    {
        // The bindings take their values from the command, so later changes to its title,
        // description, enabled state or highlight reach this item without extra code.
        this.Bind(b => b.Title, command, c => c.Title);
        this.Bind(b => b.ToolTip, command, c => c.Description);
        this.Bind(b => b.Enabled, command, c => c.Enabled);
        this.Bind(b => b.Highlighted, command, c => c.Highlighted);

        m_layout.Spacing = new Size(Theme.LayoutSpacing, 0);
        m_layout.Padding = new Padding(Theme.LayoutPadding, 0);

        Command = command;
        Group = command.Group;
    }

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();

        // Each icon is replaced only when the theme has one for the command's icon id; otherwise
        // the icon loaded earlier stays.
        if (Theme.TryGetIcon(Command.IconId, out var icon, size: IconSize.Compact))
            m_icon = icon;

        if (Theme.TryGetIcon(Command.IconId, out var iconHightlighted, IconStyle.Highlighted, IconSize.Compact))
            m_iconHighlighted = iconHightlighted;

        // A focused item shows the highlighted icon and any other item shows the plain one.
        Image = Focused ? m_iconHighlighted : m_icon;
    }

    protected override async Task OnSelected()
    {
        await base.OnSelected();
        // The command runs only after the base selection work has finished.
        Command.Execute();
    }
}
