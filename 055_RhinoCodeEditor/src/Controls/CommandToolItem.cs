using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// A custom implementation of a button item that links it to an assigned command.
/// <para>This button item takes the following command properties:</para>
/// <para>- Title</para>
/// <para>- Description</para>
/// <para>- Enabled</para>
/// <para>- Highlighted</para>
/// <para>Additonally, there is a `ToolItemImageSize` constant which defines the required size for the icons assigned to this item.</para>
/// </summary>
class CommandToolItem : ButtonToolItem, IThemeable
{
    public static Size ToolItemImageSize { get; } = new(20, 20);

    public string IconId { get; }

    protected Icon m_icon;
    protected Icon m_iconHighlighted;

    bool _highlighted;
    public bool Highlighted
    {
        get => _highlighted;
        set
        {
            _highlighted = value;
            // Swaps the shown image at once; if UpdateTheme has not yet run, the chosen icon field
            // can still be null.
            Image = Highlighted ? m_iconHighlighted : m_icon;
        }
    }

    public CommandToolItem(BaseCommand command) : base(command)
    {
        IconId = command.IconId;

        this.Bind(b => b.Text, command, c => c.Title);
        this.Bind(b => b.ToolTip, command, c => c.Description);
        this.Bind(b => b.Enabled, command, c => c.Enabled);
        this.Bind(b => b.Highlighted, command, c => c.Highlighted);
    }

    public virtual void UpdateTheme()
    {
        var theme = ThemeRegistry.ActiveTheme;

        // A failed lookup keeps the previous icon, so a theme missing this id leaves the last
        // theme's icon in place.
        if (theme.TryGetIcon(IconId, out Icon icon, IconStyle.Default, IconSize.Compact))
        {
            m_icon = icon.CenterIconToSize(ToolItemImageSize);
        }

        if (theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted, IconSize.Compact))
        {
            m_iconHighlighted = icon.CenterIconToSize(ToolItemImageSize);
        }

        // Reapplies the image because the icon fields were replaced without going through the
        // Highlighted setter.
        Image = Highlighted ? m_iconHighlighted : m_icon;
    }
}
