/*
 * Abstract base for options tab pages: subclasses supply UpdateOptions and ResetOptions, and
 * styling refreshes the theme, then paints the page with the theme's field color.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Controls;

internal abstract class BaseTabPageOptions : RhinoCodeEditor.Controls.BaseTabPage, IStyledControl
{
    StyleScope IStyledControl.StyleScope { get; }

    public abstract void UpdateOptions();
    public abstract void ResetOptions();

    public virtual void UpdateStyle(RCE rce)
    {
        UpdateTheme();
        BackgroundColor = ThemeRegistry.ActiveTheme.FieldColor;
    }
}
