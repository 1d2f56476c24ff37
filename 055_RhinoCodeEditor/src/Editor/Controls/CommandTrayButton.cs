/*
 * Editor tray button for a command whose width follows the active theme's icon sizes each time the
 * theme is updated.
 */
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Tasks;
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Controls;

internal abstract class CommandTrayButton : RhinoCodeEditor.Controls.CommandTrayButton
{
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public CommandTrayButton(BaseCommand cmd, bool compact) : base(cmd, compact)
    {

    }

    public override void UpdateTheme()
    {
        base.UpdateTheme();

        UI.Theme theme = ThemeRegistry.ActiveTheme;
        Size compactSize = theme.GetIconSize(IconSize.Compact);
        Size normalSize = theme.GetIconSize(IconSize.Default);

        // Only the width is set: a compact button takes compactSize.Width and any other takes
        // normalSize.Width.
        this.Width = Button.Compact ? compactSize.Width : normalSize.Width;
    }
}
