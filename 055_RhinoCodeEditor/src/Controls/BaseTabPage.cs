/*
 * Tab page implementing IThemeable, with an empty, overridable UpdateTheme.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Controls
{
  public class BaseTabPage : TabPage, IThemeable
  {
    public virtual void UpdateTheme()
    {
    }
  }
}
