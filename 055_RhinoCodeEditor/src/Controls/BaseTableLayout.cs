/*
 * Eto table layout base whose UpdateTheme does nothing unless overridden.
 */
namespace RhinoCodeEditor.Controls
{
    public abstract class BaseTableLayout : Eto.Forms.TableLayout, Themes.IThemeable
    {
        public virtual void UpdateTheme()
        { }
    }
}
