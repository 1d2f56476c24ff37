/*
 * Adapts the shared command button to the editor's styling interface, so a style update simply
 * re-applies the current theme.
 */
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class CommandButton : RhinoCodeEditor.Controls.CommandButton, IStyledControl
{
    public StyleScope StyleScope { get; } = StyleScope.Theme;

    public CommandButton(BaseCommand command, bool compact = false) : base(command, compact) { }

    public void UpdateStyle(RCE b) => UpdateTheme();
}
