/*
 * Adapts the shared icon button, compact by default, to the editor's styling interface; a style
 * update re-applies the theme.
 */
using Eto.Forms;

using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Controls;

internal class IconButton : RhinoCodeEditor.Controls.IconButton, IStyledControl
{
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public IconButton(string iconId, bool compact = true) : base(iconId, compact) { }

    public virtual void UpdateStyle(RCE rce) => UpdateTheme();
}
