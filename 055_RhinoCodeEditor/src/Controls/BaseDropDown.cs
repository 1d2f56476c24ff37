/*
 * Drop-down base giving subclasses an empty, overridable theme-refresh hook.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Controls;

public abstract class BaseDropDown : DropDown, IThemeable
{
    public virtual void UpdateTheme()
    {

    }
}
