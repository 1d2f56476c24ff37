/*
 * Scrollable base implementing IThemeable, with an empty UpdateTheme to override.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Controls
{
  public abstract class BaseScrollable : Scrollable, IThemeable
  {
    public virtual void UpdateTheme()
    {
    }
  }
}
