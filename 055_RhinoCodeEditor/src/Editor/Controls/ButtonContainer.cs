/*
 * Sizes a panel to the active theme's default or compact icon size, with compact mode on unless
 * the constructor says otherwise.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Controls;

internal class ButtonContainer : Panel, IStyledControl
{
    private bool _compact = true;

    private Eto.Drawing.Size _defaultSize = Eto.Drawing.Size.Empty;
    private Eto.Drawing.Size _compactSize = Eto.Drawing.Size.Empty;

    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public ButtonContainer(bool compact = true)
    {
        _compact = compact;
    }

    public bool IsCompact
    {
        get { return _compact; }
        // The cached sizes start empty (zero) until UpdateStyle fills them, and UpdateStyle itself
        // does not resize, so new sizes take effect only when IsCompact is next assigned.
        set { _compact = value; UpdateSize(); }
    }

    public virtual void UpdateStyle(RCE rce)
    {
        var theme = RhinoCodeEditor.UI.ThemeRegistry.ActiveTheme;
        _defaultSize = theme.GetIconSize(RhinoCodeEditor.UI.IconSize.Default);
        _compactSize = theme.GetIconSize(RhinoCodeEditor.UI.IconSize.Compact);
    }

    private void UpdateSize()
    {
        Width = _compact ? _compactSize.Width : _defaultSize.Width;
        Height = _compact ? _compactSize.Height : _defaultSize.Height;
    }
}
