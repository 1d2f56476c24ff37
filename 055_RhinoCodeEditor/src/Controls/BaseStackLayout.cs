/*
 * StackLayout base implementing IThemeable, with an empty UpdateTheme to override.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Controls
{
  public abstract class BaseStackLayout : StackLayout, IThemeable
  {
    public virtual void UpdateTheme()
    {
    }
  }
}
