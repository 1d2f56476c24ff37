/*
 * Icon button that mirrors a command's icon, description, enabled and highlighted state through
 * bindings, and runs the command on mouse up while enabled.
 */
using Eto.Forms;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

public class CommandButton : BaseIconView
{
    public BaseCommand Command { get; }

    public CommandButton(BaseCommand command, bool compact) : base(command.IconId, compact)
    {
        Command = command;
        CreateBindings(command);
    }

    /// <summary>
    /// After refreshing the icon, sizes the control to the active theme's compact or default icon
    /// dimensions, so a theme switch or a bound IconId change also resizes it.
    /// </summary>
    public override void UpdateTheme()
    {
        base.UpdateTheme();

        var theme = ThemeRegistry.ActiveTheme;
        var dimension = theme.GetIconSize(IconSize.Default);
        var compact = theme.GetIconSize(IconSize.Compact);

        Width = Compact ? compact.Width : dimension.Width;
        Height = Compact ? compact.Height: dimension.Height;
    }

    protected virtual void CreateBindings(BaseCommand command)
    {
        this.Bind(b => b.IconId, command, c => c.IconId);
        this.Bind(b => b.ToolTip, command, c => c.Description);
        this.Bind(b => b.Enabled, command, c => c.Enabled);
        this.Bind(b => b.Highlighted, command, c => c.Highlighted);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        e.Handled = true;
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (Enabled)
        {
            Command.Execute();
            // Clears hover after running so the icon returns to its resting look.
            Hover = false;
        }

        base.OnMouseUp(e);
    }
}
