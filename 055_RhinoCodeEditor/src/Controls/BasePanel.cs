/*
 * Eto panel base whose UpdateTheme does nothing unless overridden.
 */
namespace RhinoCodeEditor.Controls
{
    public abstract class BasePanel : Eto.Forms.Panel, Themes.IThemeable
    {
        public virtual void UpdateTheme()
        { }
    }
}
