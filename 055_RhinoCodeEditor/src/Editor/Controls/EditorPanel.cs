using Eto.Forms;

using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// Represents the base panel container for editor widgets.
/// </summary>
internal abstract class EditorPanel : BasePanel, IStyledControl
{
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    protected EditorPanel() { }

    /// <summary>
    /// Applies the active theme's field color as the background; subclasses that override this
    /// should call it.
    /// </summary>
    public virtual void UpdateStyle(RCE rce)
    {
        BackgroundColor = RhinoCodeEditor.UI.ThemeRegistry.ActiveTheme.FieldColor;
    }
}
