/*
 * Abstract drawable for editor panels whose style update paints the background with the active
 * theme's field color; StyleScope defaults to Theme and subclasses may change it.
 */
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Controls;

internal abstract class EditorPanelDrawable : Components.BaseDrawable, IStyledControl
{
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    protected EditorPanelDrawable()
    {
    }

    public virtual void UpdateStyle(RCE rce)
    {
        BackgroundColor = ThemeRegistry.ActiveTheme.FieldColor;
    }
}
